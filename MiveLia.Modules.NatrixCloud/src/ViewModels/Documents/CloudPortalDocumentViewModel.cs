/*
 * Backs a document tab that shows one cloud account's teams, jobs, team members and credits, and
 * runs user actions against the server through an IClientApi. After construction, Connect supplies
 * the client, builds the account and admin panels and runs the first fetch. A four-second
 * dispatcher timer then keeps calling FetchAndUpdateView, which reloads the account, team, user
 * and job arrays. Those cached arrays are the shared state: command handlers call the server,
 * patch or replace the matching cache entry, then call UpdateView, which rebuilds the bound
 * collections, selection and panels on the UI thread. Dispose sets a closed flag that the timer
 * handler checks.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Dialogs;
using System.Threading.Tasks;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Wpf.Utils;
using MiveLia.Wpf.Dialogs;
using MiveLia.Shell.Api.Services;
using MiveLia.Modules.NatrixCloud.ViewModels.Panels;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using System.Windows.Media;
using Prism.Ioc;
using MiveLia.Modules.NatrixCloud.Services;
using System.Runtime.CompilerServices;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Documents
{
    /// <summary>
    /// Drives its tab through the inherited Title, Description, Icon and IsActive members.
    /// </summary>
    internal class CloudPortalDocumentViewModel : DocumentBase
    {
        const bool BACKGROUND_POLLING_ENABLED = true;

        private ISystemDialogService _dialogService;
        private readonly IDocumentService _documentService;
        private string _displayName;
        /// <summary>
        /// Null until Connect runs; the poll returns early and the tab stays in its loading state
        /// while it is null.
        /// </summary>
        private IClientApi _client;
        /// <summary>
        /// The signed-in account from the last fetch, kept so the next fetch can detect changed
        /// team rights.
        /// </summary>
        private CloudUser _account;
        private TeamViewModel _selectedTeam;
        /// <summary>
        /// Raw server lists: each fetch replaces them whole, and the Update overloads and dialog
        /// callbacks patch or extend them between fetches.
        /// </summary>
        private CloudUser[] _allUsers;
        private CloudJob[] _allJobs;
        private CloudTeam[] _allTeams;
        private bool _teamSelectorVisible;
        /// <summary>
        /// Set by Dispose and read by the timer handler, which then unhooks itself instead of
        /// restarting.
        /// </summary>
        private bool _closed;
        private DispatcherTimer _updateTimer;
        private string _noConnectionError;
        private bool _isSystemAdministrator;
        private bool _isSelectedTeamAdministrator;
        private bool _isLoading;
        private AccountPanelViewModel _accountPanel;
        private SystemAdminPanelViewModel _systemAdminPanel;
        /// <summary>
        /// Nullable so that the first UpdateView can pick a default from the user's rights; once it
        /// holds a value, UpdateView leaves it alone.
        /// </summary>
        private bool? _showAllJobs;
        private ImageSource _iconOk;
        private ImageSource _iconError;
        private ImageSource _iconBusy;

        /// <summary>
        /// Rebuilt from the raw arrays by UpdateView; Jobs holds only the selected team's jobs, and
        /// TeamMembers and CreditsPlot are also fed from the selected team.
        /// </summary>
        public ObservableUserCollection Users { get; }
        public ObservableTeamCollection Teams { get; }
        public ObservableJobCollection Jobs { get; }
        public ObservableTeamMembersCollection TeamMembers { get; }
        public CreditsPlotViewModel CreditsPlot { get; }

        /// <summary>
        /// Reads through the client, so it is only usable after Connect.
        /// </summary>
        public string User
        {
            get => _client.UserName;
        }

        public bool IsLoading
        {
            get => _isLoading;
            // Each change re-runs UpdateTab so the tab icon and description follow the loading
            // state.
            set => SetProperty<bool>(ref _isLoading, value, UpdateTab);
        }

        public TeamViewModel SelectedTeam
        {
            get => _selectedTeam;
            // Prism runs the UpdateView callback only when the value actually changes,
            // re-filtering jobs, members and the credits plot for the new team.
            set => SetProperty(ref _selectedTeam, value, UpdateView);
        }

        public bool IsSelectedTeamAdministrator
        {
            get => _isSelectedTeamAdministrator;
            set => SetProperty(ref _isSelectedTeamAdministrator, value);
        }

        public bool IsSystemAdministrator
        {
            get => _isSystemAdministrator;
            set => SetProperty(ref _isSystemAdministrator, value, UpdateTab);
        }

        public bool TeamSelectorVisible
        {
            get => _teamSelectorVisible;
            set => SetProperty(ref _teamSelectorVisible, value);
        }

        public bool ShowAllJobs
        {
            // Reads as false while no default has been chosen yet.
            get => _showAllJobs.GetValueOrDefault();
            set => SetProperty(ref _showAllJobs, value);
        }

        public AccountPanelViewModel AccountPanel
        {
            get => _accountPanel;
            set => SetProperty(ref _accountPanel, value);
        }

        public SystemAdminPanelViewModel AdminPanel
        {
            get => _systemAdminPanel;
            set => SetProperty(ref _systemAdminPanel, value);
        }

        public string NoConnectionError
        {
            get => _noConnectionError;
            // A non-empty value takes priority over every other state in UpdateTab.
            set => SetProperty(ref _noConnectionError, value, UpdateTab);
        }

        public ICommand ShowCreateNewUserDialogCommand { get; }
        public ICommand ShowCreateNewTeamDialogCommand { get; }
        public ICommand ShowTeamPropertiesDialogCommand { get; }
        public ICommand ShowAddTeamMemberDialogCommand { get; }
        public ICommand DeleteTeamCommand { get; }
        public ICommand DeleteJobCommand { get; }
        public ICommand StopJobCommand { get; }
        public ICommand StartNewJobCommand { get; }
        public ICommand KickTeamMemberCommand { get; }
        public ICommand ChangeUserTeamAccessCommand { get; }
        public ICommand ShowImpersonateUserDialogCommand { get; }
        public ICommand ShowAddFreeCreditsDialogCommand { get; }
        public ICommand NavigateBuyCreditsPageCommand { get; }
        public CloudPortalDocumentViewModel(ISystemDialogService dialogService, IDocumentService documentService, string displayName)
        {
            // Set before the client exists: the setter's UpdateTab takes the loading branch, whose
            // null-conditional access tolerates the missing client.
            IsLoading = true;
            this._dialogService = dialogService;
            this._documentService = documentService;
            this._displayName = displayName;
                        
            Users = new ObservableUserCollection();
            Teams = new ObservableTeamCollection();
            Jobs = new ObservableJobCollection();
            TeamMembers = new ObservableTeamMembersCollection();
            CreditsPlot = new CreditsPlotViewModel();

            DeleteJobCommand = new DelegateCommand<JobViewModel>(DeleteJob);
            StopJobCommand = new DelegateCommand<JobViewModel>(StopJob);
            StartNewJobCommand = new DelegateCommand(ShowStartNewJobDialog);
            ShowCreateNewUserDialogCommand = new DelegateCommand(ShowCreateUserDialog);
            KickTeamMemberCommand = new DelegateCommand<TeamMembershipViewModel>(KickTeamMember);
            ChangeUserTeamAccessCommand = new DelegateCommand<TeamMembershipViewModel>(ChangeUserTeamAccess);
            ShowCreateNewTeamDialogCommand = new DelegateCommand(ShowCreateNewTeamDialog);
            ShowTeamPropertiesDialogCommand = new DelegateCommand<TeamViewModel>(ShowTeamPropertiesDialog);
            ShowImpersonateUserDialogCommand = new DelegateCommand(ShowImpersonateUserDialog);
            ShowAddTeamMemberDialogCommand = new DelegateCommand(ShowAddTeamMemberDialog);
            DeleteTeamCommand = new DelegateCommand<TeamViewModel>(DeleteTeam);

            // Starts before Connect; ticks that fire before a client is set do nothing because
            // FetchAndUpdateView returns early.
            _updateTimer = new DispatcherTimer();
            _updateTimer.Interval = TimeSpan.FromSeconds(4);
            _updateTimer.Tick += UpdateTimerOnTick;
            _updateTimer.Start();

            _iconOk = Images.FromResource("IconsVS/CloudOK.png", "MiveLia.Wpf");
            _iconBusy = Images.FromResource("IconsVS/CloudRefresh.png", "MiveLia.Wpf");
            _iconError = Images.FromResource("IconsVS/CloudError.png", "MiveLia.Wpf");

            // Runs again now that the icons are loaded, since the earlier call from the IsLoading
            // setter ran while they were still null.
            UpdateTab();
        }

        /// <summary>
        /// Picks the tab state in priority order: error text, then loading, then the connected
        /// state. The last branch dereferences the client, so IsLoading must stay true until
        /// Connect has set it.
        /// </summary>
        private void UpdateTab()
        {
            if (!string.IsNullOrEmpty(NoConnectionError))
            {
                Description = NoConnectionError;
                Icon = _iconError;
            }
            else if (IsLoading)
            {
                Icon = _iconBusy;
                Description = $"Loading...\n{_client?.BaseUri}";
            }
            else
            {
                Description = $"{_client.UserName}\n{_client.BaseUri}";
                Icon = _iconOk;
            }
        }

        private async void ChangeUserTeamAccess(TeamMembershipViewModel member)
        {
            // Invited users can only have User access. Any other choice is reverted locally
            // and the server is not called.
            if (member.Status == TeamMembershipStatus.Invited)
            {
                if (member.TeamAccess != TeamAccess.User)
                {
                    _dialogService.ShowWarningDialog("Invited users can't be admins or suspended.");
                }

                member.TeamAccess = TeamAccess.User;
            }
            else
            {
                try
                {
                    // Builds a TeamId-to-access map from the cached user record; Single throws
                    // when the login does not match exactly one cached user, and the catch below
                    // reports it.
                    var accessLookup = _allUsers.Single(x => x.Login == member.UserName).Teams.ToDictionary(x => x.TeamId, x => x.Access);

                    // The server is called only when the chosen access differs from the cache. For
                    // example, if the cache says User for this team and the combo now says Admin,
                    // that one entry is changed and the whole map is sent.
                    if (member.TeamAccess != accessLookup[member.TeamId])
                    {
                        accessLookup[member.TeamId] = member.TeamAccess;

                        // Sends the complete access map with one entry changed; the other update
                        // arguments are left at their defaults.
                        var updatedUser = await _client.UpdateUser(
                            member.UserName, 
                            default,
                            default,
                            default,
                            default,
                            accessLookup);
                        
                        // Puts the server's copy into the cache so that UpdateView shows the
                        // stored access rather than the local edit.
                        var index = Array.FindIndex(_allUsers, x => x.Login == updatedUser.Login);
                        if (index != -1)
                        {
                            _allUsers[index] = updatedUser;
                        }

                        UpdateView();
                    }
                }
                catch (Exception ex)
                {
                    _dialogService.ShowErrorDialog(ex.Message);
                }
            }
        }

        private async void KickTeamMember(TeamMembershipViewModel member)
        {
            // Nothing happens unless the user confirms with OK.
            var dialogResult = _dialogService.ShowQuestionDialog($"Remove user {member.UserName} from {member.TeamName}?", MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "Remove user");
            if (dialogResult.Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                // The server returns the changed team, which replaces the cached entry through
                // Update(CloudTeam).
                var updatedTeam = await _client.RemoveTeamInvites(member.TeamId, member.UserName);

                Update(updatedTeam);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Lets the user pick a project file, loads it and opens the start-training dialog with the
        /// project, a drive-rooted storage and the selected team.
        /// </summary>
        private void ShowStartNewJobDialog()
        {
            string file = _dialogService.ShowOpenFileBrowserDialog("Project File (*.improj)|*.improj|All Files (*.*)|*.*");
            if(string.IsNullOrWhiteSpace(file))
            {
                return;
            }

            // Splits the path at its root. For example, "C:\Work\a\b.improj" gives drive "C:\",
            // the remainder "Work\a\b.improj", and basePath "Work\a".
            string drive = Path.GetPathRoot(file);
            string basePath = Path.GetDirectoryName(file.Substring(drive.Length));

            Brirotra.Natrix.Project.ImProject project = Brirotra.Natrix.Project.ImProject.Load(file);

            // Disposed when this method returns, which is after the ShowDialog call below.
            using var fileStorage = new Brirotra.Natrix.Storage.Drive.FileStorage(drive, false, false);

            var parameters = new DialogParameters
            {
                { "Name", Path.GetFileNameWithoutExtension(file) },
                { "Project", project },
                { "ProjectFileName", file },
                { "Storage", fileStorage },
                { "BasePath", basePath },
                { "CodeResources", null },
                { "Client", _client },
                { "SelectedTeamId", _selectedTeam.Id }
            };

            // No callback is passed, so nothing here reacts to the result; a new job reaches the
            // list only when a later fetch reloads the job array.
            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/StartTrainingDialog", parameters, null);
        }

        private async void StopJob(JobViewModel job)
        {
            var dialogResult = _dialogService.ShowQuestionDialog($"Do you want to stop job '{job.Name}'?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Stop", "_Cancel", "Do this for all items", false, null, "Stop job");
            if (dialogResult.Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                // Stopping is done by setting the job status to Aborted; the returned job replaces
                // the cached one through Update(CloudJob).
                var updatedJob = await _client.UpdateJobStatus(job.JobId, CloudJobStatus.Aborted);

                Update(updatedJob);
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private async void DeleteJob(JobViewModel job)
        {
            var dialogResult = _dialogService.ShowWarningDialog($"This will permanently delete job '{job.Name}'?", MessageBoxButton.OKCancel);
            if (dialogResult.Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                await _client.DeleteJob(job.JobId);
                
                // After the server confirms, the job is removed from the cache and only the job
                // list is re-synced, without a full UpdateView.
                _allJobs = _allJobs.Where(x => x.Id != job.JobId).ToArray();

                SyncJobsModel();
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private async void DeleteTeam(TeamViewModel team)
        {
            var dialogResult = _dialogService.ShowWarningDialog($"This will permanently delete team '{team.Name}'\nincluding ALL JOBS?", MessageBoxButton.OKCancel);
            if (dialogResult.Result != ButtonResult.OK)
            {
                return;
            }

            try
            {
                await _client.DeleteTeam(team.Id);

                // Only the job list is re-synced here; the Teams collection reflects the shortened
                // array at the next UpdateView.
                _allTeams = _allTeams.Where(x => x.Id != team.Id).ToArray();

                SyncJobsModel();
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private async void UpdateTimerOnTick(object sender, EventArgs e)
        {
            // The timer is paused while a fetch is in flight so ticks cannot overlap; it restarts
            // only after the fetch completes.
            _updateTimer.Stop();

            if (_closed)
            {
                // Once the document is closed the handler detaches and the timer is not restarted.
                _updateTimer.Tick -= UpdateTimerOnTick;
                return;
            }

            await FetchAndUpdateView();
            _updateTimer.Start();
        }

        private async Task FetchAndUpdateView()
        {
            // Returns before the try block, so IsLoading is not cleared while there is no client.
            if(_client == null)
            {
                return;
            }
            try
            {
                var account = await _client.GetUser(_client.UserName);

                // When the account's team access differs from the previous fetch, forces a fresh
                // authentication and fetches the account again, keeping that second copy. The
                // first fetch has no previous account to compare, so it is taken as is.
                if (_account != null && !HaveSameTeamAdminRights(_account.Teams, account.Teams))
                {
                    _client.Authenticate(forceRefresh: true);
                    var updatedAccount = await _client.GetUser(_client.UserName);

                    _account = updatedAccount;
                }
                else
                {
                    _account = account;
                }

                // The lists load one after another; if one call throws, the arrays loaded before
                // it are already replaced and the later ones keep their old contents.
                var teams = await _client.GetTeamList();
                _allTeams = teams;

                var users = await _client.GetUserList();
                _allUsers = users;

                var jobs = await _client.GetJobList(false);
                _allJobs = jobs;

                UpdateView();

                // Runs RefreshExpiresIn on each shown job on every poll, iterating a copied array
                // of the collection.
                foreach (var job in Jobs.ToArray())
                {
                    job.RefreshExpiresIn();
                }

                // A successful poll clears any earlier error, so the tab returns to its normal
                // state.
                NoConnectionError = null;
            }
            catch (Exception ex)
            {
                // Failures are stored on the UI thread; UpdateTab then shows this text with the
                // error icon.
                DispatcherHelper.Invoke(() => NoConnectionError = $"Failed to get job.\n{ex.Message}");
            }
            finally
            {
                // Runs on success and failure, so the busy icon is cleared once any fetch with a
                // client has finished.
                DispatcherHelper.Invoke(() => IsLoading = false);
            }
            
        }

        /// <summary>
        /// True when both arrays have the same length and every old entry has a new entry with the
        /// same TeamId and Access. For example, old [(A, Admin)] against new [(A, User)] gives
        /// false. Duplicate entries can still pass: old [(A, User), (A, User)] against new [(A,
        /// User), (B, Admin)] gives true.
        /// </summary>
        private bool HaveSameTeamAdminRights(CloudTeamMember[] accountTeams, CloudTeamMember[] updatedAccountTeams)
        {
            if(accountTeams.Length != updatedAccountTeams.Length)
            {
                return false;
            }
            if(accountTeams.Any(a => !updatedAccountTeams.Any(u => u.TeamId == a.TeamId && u.Access == a.Access)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the passed summary with per-status job counts for one team and returns that same
        /// object; jobs in any other status are not counted. For example, two Completed jobs and
        /// one Started job give Completed 2, Running 1 and 0 for the rest.
        /// </summary>
        private CloudModelsSummary GetModelSummaryForTeam(Guid TeamId, CloudModelsSummary modelsSummary)
        {
            modelsSummary.Completed = _allJobs.Count(j => j.TeamId == TeamId && j.Status == CloudJobStatus.Completed);
            modelsSummary.Running = _allJobs.Count(j => j.TeamId == TeamId && j.Status == CloudJobStatus.Started);
            modelsSummary.Pending = _allJobs.Count(j => j.TeamId == TeamId && j.Status == CloudJobStatus.Pending);
            modelsSummary.Failed = _allJobs.Count(j => j.TeamId == TeamId && j.Status == CloudJobStatus.Failed);
            modelsSummary.Aborted = _allJobs.Count(j => j.TeamId == TeamId && j.Status == CloudJobStatus.Aborted);

            return modelsSummary;
        }

        /// <summary>
        /// Each Update overload replaces the cached entry with the same key (Id for teams and jobs,
        /// Login for users); an unknown entry is not added, but the view is refreshed either way.
        /// </summary>
        void Update(CloudTeam updated)
        {
            var index = Array.FindIndex(_allTeams, x => x.Id == updated.Id);
            if (index >= 0)
            {
                _allTeams[index] = updated;
            }

            UpdateView();
        }
        void Update(CloudUser updated)
        {
            var index = Array.FindIndex(_allUsers, x => x.Login == updated.Login);
            if (index >= 0)
            {
                _allUsers[index] = updated;
            }

            UpdateView();
        }

        void Update(CloudJob updated)
        {
            var index = Array.FindIndex(_allJobs, x => x.Id == updated.Id);
            if(index >= 0)
            {
                _allJobs[index] = updated;
            }
            
            UpdateView();
        }

        /// <summary>
        /// Needs the account, both panels and a selected team, so it is only valid after Connect
        /// and a successful fetch.
        /// </summary>
        private void UpdateView()
        {
            // Calls from a background thread, such as a Connect started with Task.Run, are re-sent
            // to the UI thread so bound collections change only there.
            if (!DispatcherHelper.Dispatcher.CheckAccess())
            {
                DispatcherHelper.Invoke(() => UpdateView());
                return;
            }

            // Teams are synced first because that step may change SelectedTeam, which the
            // following steps filter on.
            SyncTeamsModel();
            SyncJobsModel();
            SyncTeamMembers();
            SyncCreditsPlot();
            AccountPanel.Update(_account);
            AdminPanel.Update(_allUsers);
            IsSystemAdministrator = _account.IsSystemAdministrator;

            UpdateTab();

            // The default is picked only once: admins of the system or of the selected team see
            // all jobs at first.
            if (!_showAllJobs.HasValue)
            {
                ShowAllJobs = IsSystemAdministrator || IsSelectedTeamAdministrator;
            }
        }

        private void SyncCreditsPlot()
        {
            CreditsPlot.Sync(SelectedTeam.Model);
        }

        private void SyncTeamMembers()
        {
            TeamMembers.Sync(SelectedTeam.Model, _allUsers);
        }

        private void SyncJobsModel()
        {
            // Only jobs whose TeamId matches the selected team are shown.
            Jobs.Sync(_allJobs.Where(x => x.TeamId == SelectedTeam.Id));
        }

        private void SyncTeamsModel()
        {
            Teams.Sync(_allTeams);

            // Runs on the first sync or after the selected team has left the list. The account's
            // default team is preferred, otherwise the first team; setting the property starts a
            // nested UpdateView, which finds the team present and does not select again.
            if (!Teams.Contains(SelectedTeam))
            {
                SelectedTeam = Teams.FirstOrDefault(x => (_account.DefaultTeamId.HasValue && x.Id == _account.DefaultTeamId.Value)) ?? Teams.FirstOrDefault();
            }

            // The team selector is shown only when there is more than one team to choose from.
            TeamSelectorVisible = Teams.Count > 1;
            // System administrators count as administrators of every team; anyone else needs an
            // Admin entry for the selected team.
            IsSelectedTeamAdministrator = (_account.IsSystemAdministrator || _account.Teams.Any(x => x.TeamId == SelectedTeam.Id && x.Access == TeamAccess.Admin));

            // Member counts and job summaries are computed only for administrators, for every team
            // in the list.
            if (IsSelectedTeamAdministrator)
            {
                foreach(var team in Teams)
                {
                    // Counts users with at least one membership entry for the team, so a user
                    // listed twice for it is counted once.
                    team.UserCount = _allUsers
                        .Where(x => x.Teams.Where(y => y.TeamId == team.Id).Count() > 0)
                        .Count();

                    // Update Subscription Member Count
                    team.Model.Subscription.MemberCount = team.UserCount;

                    // A new summary object is built on each sync rather than updating the old one.
                    team.ModelsSummary = GetModelSummaryForTeam(team.Id, new CloudModelsSummary());
                }
            }
        }

        /// <summary>
        /// Binds this document to a client, sets the title (marked when impersonated), creates the
        /// panels and awaits the first fetch.
        /// </summary>
        public async Task Connect(IClientApi client)
        {
            this._client = client;

            IsLoading = true;

            if (_client.Impersonated)
            {
                Title = $"{_client.UserName} (Impersonated)";
            }
            else
            {
                Title = _displayName;
            }
            Description = _displayName;

            AccountPanel = new AccountPanelViewModel(_dialogService, _client);
            // The admin panel gets the document service from the Prism container rather than the
            // one given to this document.
            AdminPanel = new SystemAdminPanelViewModel(_dialogService, _client, ContainerLocator.Current.Resolve<IDocumentService>());
            Jobs.Client = _client;

            await FetchAndUpdateView();
        }

        /// <summary>
        /// Delegates the comparison to the other client, passing this document's client.
        /// </summary>
        public bool IsSameAccount(IClientApi other)
        {
            return other.IsSameAccount(this._client);
        }

        /// <summary>
        /// On OK, appends the new user to the cache and adds the returned team only if no cached
        /// team has its Id, then refreshes and confirms.
        /// </summary>
        private void ShowCreateUserDialog()
        {
            var parameters = new DialogParameters
                {
                    { "Client", _client },
                    { "Team", SelectedTeam },
                    { "Teams", Teams },
                };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/CreateUserDialog", parameters, delegate (IDialogResult result)
            {
                if (result.Result == ButtonResult.OK)
                {
                    var newUser = result.Parameters.GetValue<CloudUser>("User");
                    _allUsers = _allUsers.Concat(new CloudUser[] { newUser }).ToArray();

                    var newTeam = result.Parameters.GetValue<CloudTeam>("NewTeam");
                    if (_allTeams.All(x => x.Id != newTeam.Id))
                    {
                        _allTeams = _allTeams.Concat(new CloudTeam[] { newTeam }).ToArray();
                    }

                    UpdateView();
                    
                    _dialogService.ShowInfoDialog($"Successfully created user account {newUser.Login}\n" +
                        $"User is assigned to team '{newTeam.DisplayName}'");
                }
            });
        }

        private void ShowCreateNewTeamDialog()
        {
            var parameters = new DialogParameters
                {
                    { "Client", _client },
                };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/CreateTeamDialog", parameters, delegate (IDialogResult result)
            {
                if (result.Result == ButtonResult.OK)
                {
                    var newTeam = result.Parameters.GetValue<CloudTeam>("NewTeam");
                    _allTeams = _allTeams.Concat(new CloudTeam[] { newTeam }).ToArray();
                    
                    // Runs before the selection so the Teams collection already contains the new
                    // team; Single throws if it does not.
                    UpdateView();

                    // Selecting the new team starts another UpdateView for that team.
                    SelectedTeam = Teams.Single(x => x.Id == newTeam.Id);

                    _dialogService.ShowInfoDialog($"Successfully created team " +
                        $"{newTeam.DisplayName}\n" +
                        $"You can now add users to this team.");
                }
            });
        }

        private void ShowTeamPropertiesDialog(TeamViewModel team)
        {
            var parameters = new DialogParameters
                {
                    { "Client", _client },
                    { "Team",  team?.Model ?? SelectedTeam.Model },
                    { "IsSystemAdministrator", IsSystemAdministrator },
                };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/TeamPropertiesDialog", parameters, delegate (IDialogResult result)
            {
                if (result.Result == ButtonResult.OK)
                {
                    var updatedTeam = result.Parameters.GetValue<CloudTeam>("Team");

                    Update(updatedTeam);
                }

            });
        }

        /// <summary>
        /// Opens a fixed page in the system browser and shows an error dialog if that fails.
        /// </summary>
        private void NavigateBuyCreditsPage()
        {
            try
            {
                SystemBrowserHelper.OpenBrowser("https://billing.example/manage-subscription");
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private void ShowAddTeamMemberDialog()
        {
            var parameters = new DialogParameters
                {
                    { "Client", _client },
                    { "Team", SelectedTeam.Model },
                };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/AddTeamMemberDialog", parameters, async delegate (IDialogResult result)
            {
                if (result.Result == ButtonResult.OK)
                {
                    var updatedTeam = result.Parameters.GetValue<CloudTeam>("Team");
                    var invited = result.Parameters.GetValue<string[]>("Invited");

                    // Merges the returned team first, then reloads the whole user list so that new
                    // membership records show up.
                    this.Update(updatedTeam);

                    try
                    {
                        var allUsers = await _client.GetUserList();

                        _allUsers = allUsers;
                    
                        this.UpdateView();
                    }
                    catch (Exception ex)
                    {
                        _dialogService.ShowErrorDialog(ex.Message);
                    }
                }
            });
        }

        /// <summary>
        /// On OK, opens an impersonated view of the chosen user in its own document, or activates
        /// an existing one for that account.
        /// </summary>
        private void ShowImpersonateUserDialog()
        {
            var parameters = new DialogParameters
                {
                    { "Client", _client },
                    { "Users", _allUsers },
                    { "Teams", _allTeams },
                };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/ImpersonateUserDialog", parameters, async delegate (IDialogResult result)
            {
                if (result.Result == ButtonResult.OK)
                {
                    var user = result.Parameters.GetValue<string>("User");

                    try
                    {
                        // Impersonating from an already impersonated document is refused and shown
                        // as an error.
                        if (_client.Impersonated)
                        {
                            throw new NotSupportedException("This account is already impersonated.");
                        }

                        // Wraps the current client to act as the chosen user.
                        var impersonated = new RestClient(_client, user);

                        // Reuses an open impersonated document for the same account instead of
                        // opening a duplicate.
                        var existing = _documentService.Documents
                            .OfType<CloudPortalDocumentViewModel>()
                            .FirstOrDefault(x => x.IsSameAccount(impersonated) && x._client.Impersonated == true);

                        if (existing != null)
                        {
                            existing.IsActive = true;
                        }
                        else
                        {
                            // The new document shares this one's services and display name; its
                            // Connect sets the impersonated title.
                            var document = new CloudPortalDocumentViewModel(_dialogService, _documentService, _displayName);
                            _documentService.Documents.Add(document);
                            document.IsActive = true;

                            // Connect runs on the thread pool without being awaited; its view
                            // updates marshal themselves to the UI thread.
                            _ = Task.Run(() =>
                            {
                                return document.Connect(impersonated);
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        _dialogService.ShowErrorDialog(ex.Message);
                    }
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Stops polling; a tick already in flight sees the closed flag when the timer next
            // fires and detaches its handler.
            if (disposing)
            {
                _closed = true;
                _updateTimer.Stop();
            }

        }
    }
}
