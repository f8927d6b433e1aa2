/*
 * Builds one list of a team's members and invitations from the team and the full user list.
 * Members are kept by login and updated in place, while invitation entries are rebuilt on each
 * call. Any entry not matched in the pass is removed at the end.
 */
using MiveLia.Modules.NatrixCloud.Api;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class ObservableTeamMembersCollection : ObservableCollection<TeamMembershipViewModel>
    {
        CloudTeam _team;

        public void Sync(CloudTeam team, IEnumerable<CloudUser> users)
        {
            // Switching to another team drops every entry, so rows from two teams never mix. The
            // first call also clears, because _team starts null.
            if (_team?.Id != team.Id)
            {
                Clear();
            }
            _team = team;

            var current = new HashSet<TeamMembershipViewModel>(this);

            // Refresh or add new
            foreach (var user in users)
            {
                // SingleOrDefault throws if a user lists the same team twice.
                var membership = user.Teams.SingleOrDefault(x => x.TeamId == _team.Id);
                if (membership != null)
                {
                    var userMembership = this.SingleOrDefault(x => x.UserName == user.Login);
                    if (userMembership == null)
                    {
                        userMembership = new TeamMembershipViewModel();
                        Add(userMembership);
                    }
                    userMembership.Update(membership, team.DisplayName, user);
                    current.Remove(userMembership);
                }
            }

            // Add Invites
            foreach (var user in team.Invites)
            {
                // A fresh entry is made for each invite. Entries from the previous call stay in
                // current and are removed below, unless a member with the same login took them
                // over.
                var userMembership = new TeamMembershipViewModel();
                userMembership.UpdateInvited(team, user);
                Add(userMembership);
                current.Remove(userMembership);
            }

            // Members to remove
            foreach (var noMatch in current)
            {
                Remove(noMatch);
            }
        }
    }
}
