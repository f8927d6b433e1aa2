/*
 * Backs a dialog that creates a cloud user account. The constructor fills in a random password,
 * and on open the dialog takes the API client, the current team and the team list from the dialog
 * parameters. Accept checks that the user name is an email and the password is long enough. It
 * then either creates a new team named after the user, with the user as its admin, or uses the
 * selected team with the chosen access, and adds the user through the client. The new user and the
 * team go back in the OK result; any thrown error is shown and the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;
using System.Windows.Threading;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    internal class CreateUserViewModel : BindableBase, IDialogAware
    {
        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Set only in OnDialogOpened from the "Client" parameter; OnAcceptDialog calls it, so the
        /// dialog must be opened with that key before Accept runs.
        /// </summary>
        private IClientApi _client;
        private string _title;
        private bool _isSystemAdministrator;
        private string _userName;
        private string _password;
        private TeamViewModel _team;
        private TeamAccess _teamAccess;
        private bool _isVerified;
        private ObservableTeamCollection _teams;
        /// <summary>
        /// When true, Accept creates a fresh team and ignores Team and TeamAccess.
        /// </summary>
        private bool _newTrialSubscription;

        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        public bool IsSystemAdministrator
        {
            get { return _isSystemAdministrator; }
            set
            {
                SetProperty(ref _isSystemAdministrator, value, nameof(IsSystemAdministrator));
            }
        }

        public bool NewTrialSubscription
        {
            get { return _newTrialSubscription; }
            set
            {
                SetProperty(ref _newTrialSubscription, value, nameof(NewTrialSubscription));
            }
        }


        public bool IsVerified
        {
            get { return _isVerified; }
            set
            {
                SetProperty(ref _isVerified, value, nameof(IsVerified));
            }
        }

        public TeamViewModel Team
        {
            get { return _team; }
            set
            {
                SetProperty(ref _team, value, nameof(Team));
            }
        }

        public ObservableTeamCollection Teams
        {
            get { return _teams; }
            set
            {
                SetProperty(ref _teams, value, nameof(Teams));
            }
        }

        public TeamAccess TeamAccess
        {
            get { return _teamAccess; }
            set
            {
                SetProperty(ref _teamAccess, value, nameof(TeamAccess));
            }
        }


        public ICommand GeneratePasswordCommand { get; }
        public ICommand CancelDialogCommand { get; }
        public ICommand AcceptDialogCommand { get; }

        public CreateUserViewModel(ISystemDialogService dialogService)
        {
            Title = "New User";
            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            GeneratePasswordCommand = new DelegateCommand(GeneratePassword);

            // Pre-fills Password so the field already holds a value when the dialog first shows;
            // the same method backs GeneratePasswordCommand for a new value on demand.
            GeneratePassword();
        }

        /// <summary>
        /// Builds a 10-character password: five letters drawn from a 22-letter lowercase set that
        /// omits i, l, o and w, then a hyphen, then four digits, e.g. "kqzam-4071". Each character
        /// is picked uniformly from its set with RandomNumberGenerator.GetInt32, a cryptographic
        /// source.
        /// </summary>
        private void GeneratePassword()
        {
            var alpha = "abcdefghjkmnpqrstuvxyz";
            var ends = "0123456789";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 5; ++i)
            {
                sb.Append(alpha[RandomNumberGenerator.GetInt32(alpha.Length)]);
            }
            sb.Append("-");
            for (int i = 0; i < 4; ++i)
            {
                sb.Append(ends[RandomNumberGenerator.GetInt32(ends.Length)]);
            }
            Password = sb.ToString();
        }

        /// <summary>
        /// Case-insensitive match of the whole string: a local part of letters, digits and the
        /// listed symbols, optionally split by single dots, then @, then one or more dot-terminated
        /// labels and a final label. Labels may hold hyphens but may not start or end with one, and
        /// a domain with no dot at all fails.
        /// </summary>
        static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email,
                "^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase);
        }

        private async void OnAcceptDialog()
        {
            try
            {
                // The checks run in order and stop at the first failure, showing its message and
                // leaving the dialog open; nothing is sent to the client until all of them pass.
                if (string.IsNullOrWhiteSpace(UserName))
                {
                    _dialogService.ShowErrorDialog("You must supply a user name");
                    return;
                }

                if (!IsValidEmail(UserName))
                {
                    _dialogService.ShowErrorDialog("User name must be an email address");
                    return;
                }

                // Length is counted after trimming, so "  abcd " (4 characters once trimmed)
                // fails; a generated 10-character password always passes.
                if (string.IsNullOrWhiteSpace(Password) || Password.Trim().Length<5)
                {
                    _dialogService.ShowErrorDialog("Password to week");
                    return;
                }

                // A single entry maps the team id to the access the user gets in that team.
                Dictionary<Guid, TeamAccess> teams = new Dictionary<Guid, TeamAccess>();
                CloudTeam team;
                if (NewTrialSubscription)
                {
                    var name = UserName;
                    // The team is named after the user name. If AddUser then throws, the catch
                    // below shows the error, but this code does not remove the team it already
                    // created.
                    team = await _client.CreateTeam(name, false, null, null, null);
                    teams.Add(team.Id, TeamAccess.Admin);
                }
                else
                {
                    team = Team.Model;
                    // Relies on Team having been supplied as the "Team" parameter on open; the
                    // access is whatever TeamAccess holds, which is User unless the form changed
                    // it.
                    teams.Add(Team.Id, TeamAccess);
                }
                var user = await _client.AddUser(UserName, Password, IsSystemAdministrator, IsVerified, teams);

                DialogParameters parameters = new DialogParameters();
                parameters.Add("User", user);
                // NewTeam holds the team used in either branch, so when an existing team was
                // chosen it is that team's model, not a newly created one.
                parameters.Add("NewTeam", team);

                RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = parameters });
            }
            catch (Exception ex)
            {
                // Exceptions from either client call land here; the message is shown and the
                // dialog is not closed, so the user can retry.
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            // Hands the result to Prism's close listener, which closes the dialog; the opener
            // reads ButtonResult and Parameters from it.
            RequestClose.Invoke(dialogResult);
        }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog()
        {
            // Closing is never blocked, whatever the form holds.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                // The opener must pass these keys: Client is used by Accept, Team supplies the
                // default team, and Teams is exposed only for binding. The title set here replaces
                // the constructor's "New User".
                _client = parameters.GetValue<IClientApi>("Client");
                Team = parameters.GetValue<TeamViewModel>("Team");
                Teams = parameters.GetValue<ObservableTeamCollection>("Teams");
                Title = "New User Account";
                // Access resets to User each time the dialog opens, whatever was chosen before.
                TeamAccess = TeamAccess.User;
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }
    }
}
