using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml;

using Brirotra.Natrix.Project;
using Brirotra.Xml;

using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.Properties;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixCloud.Services;

/// <summary>
/// The Cloud Service
/// </summary>
internal class CloudService: BindableBase, ICloudService
{
    /// <summary>
    /// This field is replaced rather than cleared when teams reload, so bindings see the new list
    /// only through the AvailableTeams change notification.
    /// </summary>
    private ObservableCollection<TeamViewModel> _availableTeams;

    private readonly ObservableCollection<ICloudConfig> _configs;
    /// <summary>
    /// A key here means the configuration is signed in; properties edits and removal are refused
    /// while a key exists.
    /// </summary>
    private readonly Dictionary<ICloudConfig, IClientApi> _configConnection;

    private readonly ISystemDialogService _dialogService;
    private readonly IDocumentService _documentService;

    private ICloudConfig? _activeConfig;
    private ITeamViewModel? _activeTeam;
    private CloudUser _user;

    /// <summary>
    /// Gets a collection of all configurations with named server and user.
    /// This should be used for informational purposes only. Requesting a configuration does not automatically
    /// sign in appropriate user.
    /// </summary>
    public IEnumerable<ICloudConfig> Clouds => _configs;

    /// <summary>
    /// Gets a collection of currently connected clouds.
    /// This is the collection of cloud connections for which sessions may be acquired.
    /// </summary>
    public IEnumerable<ICloudConfig> Connections => _configConnection.Keys;

    /// <summary>
    /// Gets a collection of available teams given current connection
    /// </summary>
    public IEnumerable<ITeamViewModel> AvailableTeams => _availableTeams;

    /// <summary>
    /// Gets the team that the currently connected user has as their active team
    /// </summary>
    public ITeamViewModel? ActiveTeam
    {
        get => _activeTeam;
        private set => SetProperty(ref _activeTeam, value);
    }

    /// <summary>
    /// Gets a currently active configuration
    /// </summary>
    public ICloudConfig? ActiveConfig
    {
        get => _activeConfig;
        // Changing the active configuration starts a fire-and-forget team reload; an identical
        // value does not trigger it.
        private set => SetProperty(ref _activeConfig, value, RefreshTeams);
    }

    /// <summary>
    /// Command to log in
    /// </summary>
    public ICommand LoginCommand { get; }

    /// <summary>
    /// Command to show document portal
    /// </summary>
    public ICommand ShowPortalCommand { get; }

    /// <summary>
    /// Command to log out
    /// </summary>
    public ICommand SignOutCommand { get; }

    /// <summary>
    /// Command to set selected active team
    /// </summary>
    public ICommand SetActiveTeamCommand { get; }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="dialogService">The dialog service</param>
    /// <param name="documentService">The document service</param>
    public CloudService(ISystemDialogService dialogService, IDocumentService documentService)
    {
        _dialogService = dialogService;
        _documentService = documentService;
        _configs = new ObservableCollection<ICloudConfig>();
        _configConnection = new Dictionary<ICloudConfig, IClientApi>();
        _availableTeams = new ObservableTeamCollection();

        LoginCommand = new DelegateCommand<ICloudConfig>(LoginAction);
        ShowPortalCommand = new DelegateCommand(ShowPortal);
        SignOutCommand = new DelegateCommand<ICloudConfig>(SignOut);
        SetActiveTeamCommand = new DelegateCommand<ITeamViewModel>(SetActiveTeam);
    }

    /// <summary>
    /// Show document portal
    /// </summary>
    private void ShowPortal()
    {
        try
        {
            // Login may show the sign-in dialog; null means the user cancelled and no portal is
            // opened.
            var instance = Login();
            if (instance is null) return;

            // Only one portal document is kept per account, so an existing one is brought to the
            // front instead of being duplicated.
            var existing = _documentService.Documents.OfType<CloudPortalDocumentViewModel>()
                .FirstOrDefault(x => x.IsSameAccount(instance));

            if (existing is not null)
            {
                existing.IsActive = true;
                return;
            }

            var portal = new CloudPortalDocumentViewModel(_dialogService, _documentService, instance.DisplayName);
            _documentService.Documents.Add(portal);
            portal.IsActive = true;
            // The portal is added and activated first so it shows at once while the connection
            // runs on a worker thread.
            Task.Run(() => portal.Connect(instance));
        }
        catch (System.Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message);
        }
    }

    /// <summary>
    /// Show credential loging dialog for <paramref name="cloud"/> configuration
    /// </summary>
    /// <param name="cloud">The configuration to display login dialog for</param>
    /// <returns>The result from the dialog box</returns>
    public IDialogResult ShowLoginDialog(ICloudConfig cloud)
    {
        IDialogResult? ret = null;
        var dialogParams = new DialogParameters { { "Cloud", cloud } };
        // The callback runs before ShowDialog returns, which is what fills ret by the time it is
        // read.
        _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/CloudLoginDialog", dialogParams, result => ret = result);
        return ret!;
    }

    /// <summary>
    /// Show credential loging dialog for <paramref name="cloud"/> configuration
    /// </summary>
    /// <param name="cloud">The configuration to display login dialog for</param>
    /// <returns>The result from the dialog box</returns>
    public IDialogResult ShowPropertiesDialog(ICloudConfig cloud)
    {
        // Connected configurations are locked because the live client was built from their current
        // values.
        if (_configConnection.ContainsKey(cloud))
        {
            throw new System.InvalidOperationException("This configuration is currently connected and cannot be modified. Please sign out first and try again.");
        }

        var dialogParams = new DialogParameters { { "Cloud", cloud } };
        IDialogResult? ret = null;
        _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/CloudPropertiesDialog", dialogParams, result => ret = result);
        return ret!; // can't see how it could return null
    }

    /// <summary>
    /// Save configuration to user application settings
    /// </summary>
    public void SaveConfiguration()
    {
        // The whole list is rewritten on every save, so entry order in the settings follows the
        // collection order.
        var document = ImProject.CreateXmlDocument();

        foreach (var item in _configs)
        {
            var cloudEntry = document.DocumentElement!.AddElement("CloudEntry");
            cloudEntry.AddElement("Name").InnerText = item.DisplayName;
            cloudEntry.AddElement("Server").InnerText = item.BaseUri;
            cloudEntry.AddElement("User").InnerText = item.UserName;

            // Only connected entries record connection state, and Active is written only for a
            // connected entry, which is the pair LoadConfiguration reads back.
            if (_configConnection.ContainsKey(item))
            {
                cloudEntry.AddElement("Connected").InnerText = "true";
                if (ActiveConfig == item)
                {
                    cloudEntry.AddElement("Active").InnerText = "true";
                }
            }
        }

        Settings.Default.CloudConfiguration = document.OuterXml;
        Settings.Default.Save();
    }

    /// <summary>
    /// Login command action
    /// </summary>
    /// <param name="config">The requested configuration</param>
    private void LoginAction(ICloudConfig config)
    {
        Login(config);
    }

    /// <summary>
    /// Login
    /// </summary>
    /// <param name="config">The requested configuration</param>
    /// <returns>An instance of <see cref="IClientApi"/> client, or <see langword="null"/> if the login was cancelled.</returns>
    public IClientApi? Login(ICloudConfig? config = null)
    {
        // With no profiles a default one is created and saved; otherwise the active profile, or
        // the first one, is used.
        config ??= _configs.Count == 0 ? AddInstance(Resources.DefaultCloudName, "", Resources.DefaultCloudUri) : ActiveConfig ?? _configs.First();

        // A stored connection is reused only when it needs no sign-in and is not impersonated;
        // otherwise the dialog runs again.
        if (_configConnection.TryGetValue(config, out var connection) && connection is { SignInRequired: false, Impersonated: false, })
        {
            if (config != ActiveConfig) ActiveConfig = config;
            return connection;
        }

        var result = config.ShowLoginDialog();
        if (result.Result != ButtonResult.OK) return null;

        // The dialog returns a client whose Config may be a profile not yet in the list, so it is
        // added here when no existing profile matches.
        var client = result.Parameters.GetValue<RestClient>("Client");

        if (!_configs.Any(x => client.IsConfiguredWith(x))) _configs.Add(client.Config!);

        _configConnection[client.Config!] = client;

        RaisePropertyChanged(nameof(Connections));
        // The connection is stored before the active configuration changes, because the team
        // reload reads it from the dictionary.
        ActiveConfig = client.Config;
        // Saved last so Connected and Active are written for the newly signed-in profile.
        SaveConfiguration();

        return client;
    }

    /// <summary>
    /// Signs out the specified config.
    /// </summary>
    /// <param name="config">The config to sign out from. This can be the <see cref="ActiveConfig"/> element.</param>
    public void SignOut(ICloudConfig? config)
    {
        if (config == null) return;

        // The entry is removed and saved before the client signs out, so the settings never keep a
        // signed-out profile as connected.
        _configConnection.Remove(config, out var client);

        RaisePropertyChanged(nameof(Connections));
        SaveConfiguration();

        client?.SignOut();

        // The next connected profile, or null when none remain, becomes active and triggers a team
        // reload.
        if (config == _activeConfig) ActiveConfig = _configConnection.Keys.FirstOrDefault();
    }

    /// <summary>
    /// Add a new Cloud server with given settings.
    /// </summary>
    /// <param name="name">The display name</param>
    /// <param name="user">The username</param>
    /// <param name="server">Cloud server endpoint URI</param>
    /// <returns>An <see cref="CloudConfig"/> instance</returns>
    public ICloudConfig AddInstance(string name, string user, string server)
    {
        // New profiles start with an empty password, so HasCredentials is false until one is
        // entered.
        var newItem = new CloudConfig(this, name, server, user, "");
        _configs.Add(newItem);
        SaveConfiguration();
        return newItem;
    }

    /// <summary>
    /// Remove a cloud configuration
    /// </summary>
    /// <param name="item">Configuration to remove</param>
    /// <returns><see langword="true"/> if the configuration was found and removed, <see langword="false"/> otherwise</returns>
    public bool Remove(ICloudConfig item)
    {
        if (_configConnection.ContainsKey(item))
        {
            throw new System.InvalidOperationException("This configuration is currently connected and cannot be removed. Please sign out first and try again.");
        }

        var ret = _configs.Remove(item);
        SaveConfiguration();
        return ret;
    }

    /// <summary>
    /// Load configuration from user application settings
    /// </summary>
    public void LoadConfiguration()
    {
        if (!string.IsNullOrWhiteSpace(Settings.Default.CloudConfiguration))
        {
            var document = new XmlDocument();
            document.LoadXml(Settings.Default.CloudConfiguration);

            if (document.DocumentElement != null)
            {
                // Both collections are reset only when the stored XML has a root; a blank setting
                // leaves the current lists as they are.
                _configs.Clear();
                _configConnection.Clear();
                foreach (XmlElement entryNode in document.SelectNodes("MiveLia/CloudEntry")!)
                {
                    // Missing elements pass null through, and the password is always empty because
                    // it is never stored.
                    var item = new CloudConfig(this, entryNode.GetStringValue("Name")!, entryNode.GetStringValue("Server")!, entryNode.GetStringValue("User")!, string.Empty);


                    _configs.Add(item);
                    if (entryNode.SelectSingleNode("Connected") != null)
                    {
                        // A client is recreated for each profile saved as connected, without
                        // signing in; Login reuses it only if it reports no sign-in required.
                        var connection = new RestClient(item);
                        _configConnection[item] = connection;
                        if (entryNode.SelectSingleNode("Active") != null)
                        {
                            // Setting the active profile starts a team reload, so the entry's
                            // client must already be in the dictionary.
                            ActiveConfig = item;
                        }
                    }
                }

                RaisePropertyChanged(nameof(Connections));
            }
        }

        // Guarantees at least one profile exists after loading, including when the stored XML was
        // blank or had no entries.
        if (_configs.Count == 0)
        {
            AddInstance(Resources.DefaultCloudName, "", Resources.DefaultCloudUri);
        }
    }

    /// <summary>
    /// Open a job in new document
    /// </summary>
    /// <param name="client">The client</param>
    /// <param name="job">The job</param>
    public void OpenJob(IClientApi client, CloudJob job)
    {
        // Job documents are matched by job id only, regardless of which client opened them.
        var existing = _documentService.Documents.OfType<JobDocumentViewModel>().FirstOrDefault(x => x.JobId == job.Id);
        if (existing is not null)
        {
            existing.IsActive = true;
            return;
        }

        var newDocument = new JobDocumentViewModel();
        _documentService.Documents.Add(newDocument);
        newDocument.IsActive = true;
        newDocument.Connect(client, job.DisplayName!, job.Id);
    }

    private async void RefreshTeams()
    {
        // The list and team are cleared at once, so the UI shows no stale teams from the previous
        // profile while loading.
        _availableTeams = new ObservableCollection<TeamViewModel>();
        RaisePropertyChanged(nameof(AvailableTeams));
        ActiveTeam = null;

        await UpdateAvailableTeams();
        // Runs after the team list arrives because the default team is looked up in
        // AvailableTeams.
        await UpdateActiveTeam();
    }

    private async Task UpdateActiveTeam()
    {
        if (ActiveConfig == null) return;

        if (_configConnection.TryGetValue(ActiveConfig, out var api))
        {
            try
            {
                // Find user and get the alias associated to the users default team.
                // If it can't be found look visually signal error, but keep application working with empty team list
                var user = await api.GetUser(ActiveConfig.UserName);
                _user = user;
                // A default team id that is not among the listed teams falls through to the
                // administrator and fallback paths.
                var team = AvailableTeams.FirstOrDefault(x => x.Id == _user.DefaultTeamId);
                if (team is not null)
                {
                    ActiveTeam = team;
                    return;
                }

                // Handle the case when user is a System Administrator by setting the active team to the first available team
                // This does not persist to the backend
                if (_user.IsSystemAdministrator)
                {
                    ActiveTeam = AvailableTeams.FirstOrDefault();
                    return;
                }

                // This is a trick to avoid having to modify this function. It takes the first available team if
                // it exists and calls the expected function with that team.
                // If we get here team if it means there are some available teams or admin status exists.
                // In either way SetActiveTeam should behave as expected.
                SetActiveTeam(AvailableTeams.FirstOrDefault());
            }
            catch (System.Exception)
            {
                _dialogService.ShowErrorDialog("Failed to get teams for current user. Try signing out and in again.");
                return;
            }
        }
    }

    private async Task UpdateAvailableTeams()
    {
        var teams = await GetAvailableTeams();
        _availableTeams = new ObservableCollection<TeamViewModel>(teams.Select(x => new TeamViewModel(x)));
        RaisePropertyChanged(nameof(AvailableTeams));
    }

    private async Task<CloudTeam[]> GetAvailableTeams()
    {
        // No active profile or no connection gives an empty list instead of an error.
        if (ActiveConfig == null) return [];

        if (_configConnection.TryGetValue(ActiveConfig, out var connection))
        {
            try
            {
                return await connection.GetTeamList();
            }
            catch (System.Exception)
            {
                _dialogService.ShowErrorDialog("Failed to get teams for current user. Try signing out and in again.");
                return [];
            }
        }

        return [];
    }

    /// <summary>
    /// Sets active team for selected <see cref="ActiveConfig"/> configuration.
    /// </summary>
    /// <param name="newActiveTeam">The team to set visually and in backend</param>
    private async void SetActiveTeam(ITeamViewModel? newActiveTeam)
    {
        if (newActiveTeam is null) return;
        // _user is read below, so this relies on UpdateActiveTeam having loaded the user first.
        if (_configConnection.TryGetValue(ActiveConfig!, out var api))
        {
            // The team is set locally before the backend update, so the selection holds even if
            // that update fails.
            ActiveTeam = newActiveTeam;

            // admin do not have a set team, and application cannot update team that it doesn't have access to
            if (_user?.IsSystemAdministrator == true) return;

            try
            {
                await api.UpdateUser(api.UserName!, default, newActiveTeam.Id);
            }
            catch (System.Exception)
            {
                // Not worth notifying user for minor issue that we have done our best to apply user team locally:
                // The application is working with an empty team list, thus showing current user has no team is strictly
                // incorrect. We have also surfaced it to the user through dialog.
                // This means team is fixed to the currently selected team for the remainder of the documents lifetime,
                // but after reopining this will be the case if the backend still has incorrect the team configured
                _dialogService.ShowWarningDialog("Failed to update active team in database.\nThis only means that the set active team is not persisted after logging out or switching to another connection.");
            }
        }
    }
}
