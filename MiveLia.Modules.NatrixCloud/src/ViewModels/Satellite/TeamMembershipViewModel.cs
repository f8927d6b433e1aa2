/*
 * One row of a team's member list. It is either an existing member, filled by Update from the
 * membership entry and the user, or an invited address, filled by UpdateInvited with zeroed
 * statistics. Status drives StatusDescription through its setter, so every status change also
 * refreshes the text shown to the user.
 */
using System;
using MiveLia.Modules.NatrixCloud.Api;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class TeamMembershipViewModel : BindableBase
    {
        Guid _teamId;
        string _teamName;
        string _userName;
        TeamAccess _teamAccess;
        TeamMembershipStatus _status;
        string _statusDescription;
        int _creditsUsed;
        long _storageUsed;
        int _totalJobs;
        int _totalModels;

        public Guid TeamId { get => _teamId; set => SetProperty(ref _teamId, value); }

        public string TeamName { get => _teamName; set => SetProperty(ref _teamName, value); }

        public string UserName { get => _userName; set => SetProperty(ref _userName, value); }

        public TeamAccess TeamAccess { get => _teamAccess; set => SetProperty(ref _teamAccess, value); }

        /// <summary>
        /// The callback runs only when Status changes, which is why the constructor sets the
        /// description once itself.
        /// </summary>
        public TeamMembershipStatus Status { get => _status; set => SetProperty(ref _status, value, UpdateStatusDescription); }

        public string StatusDescription { get => _statusDescription; set => SetProperty(ref _statusDescription, value); }

        public int CreditsUsed { get => _creditsUsed; set => SetProperty(ref _creditsUsed, value); }

        public long StorageUsed { get => _storageUsed; set => SetProperty(ref _storageUsed, value); }

        public int TotalJobs { get => _totalJobs; set => SetProperty(ref _totalJobs, value); }

        public int TotalModels { get => _totalModels; set => SetProperty(ref _totalModels, value); }

        public TeamMembershipViewModel()
        {
            // Fills StatusDescription for the default Status, which the setter would never do
            // because the value has not changed. A default outside the three handled statuses
            // makes this throw.
            UpdateStatusDescription();
        }

        public void Update(CloudTeamMember team, string teamName, CloudUser user)
        {
            UserName = user.Login;
            TeamAccess = team.Access;
            TeamId = team.TeamId;
            TeamName = teamName;
            CreditsUsed = team.Stats.ComputeCreditsUsed;
            StorageUsed = team.Stats.StorageUsed;
            TotalJobs = team.Stats.CurrentJobs;
            TotalModels = team.Stats.CurrentModels;
            // Verified users show as Verified and all others as Pending, even though a membership
            // entry exists for them.
            Status = user.Verified ? TeamMembershipStatus.Verified : TeamMembershipStatus.Pending;
        }

        public void UpdateInvited(CloudTeam team, string user)
        {
            UserName = user;
            TeamId = team.Id;
            TeamName = team.DisplayName;
            Status = TeamMembershipStatus.Invited;
            CreditsUsed = 0;
            StorageUsed = 0;
            TotalJobs = 0;
            TotalModels = 0;
        }

        void UpdateStatusDescription()
        {
            switch (Status)
            {
                case TeamMembershipStatus.Invited: 
                    // The \n splits each message into two display lines.
                    StatusDescription = "Invitation mail sent.\nWaiting for registration."; 
                    break;
                case TeamMembershipStatus.Pending:
                    StatusDescription = "User has not completed registration.\nAccount is created but not verified."; 
                    break;
                case TeamMembershipStatus.Verified: 
                    StatusDescription = "Account is active."; 
                    break;
                // Any status other than the three above throws, so every new TeamMembershipStatus
                // value needs a case here.
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
