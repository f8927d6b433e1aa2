using System.ComponentModel;

using MiveLia.Modules.NatrixCloud.Api;

using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixCloud.Services;

/// <summary>
/// Cloud configuration
/// </summary>
internal class CloudConfig : BindableBase, ICloudConfig, INotifyPropertyChanged
{
    /// <summary>
    /// Configurations are created only by the owning service, and every change to a persisted
    /// property is written back through it.
    /// </summary>
    private readonly CloudService _service;
    private string _displayName;
    private string _userName;
    private string _baseUri;
    private string _password;

    /// <summary>
    /// Gets or sets the name of the display of this instance of the Cloud
    /// </summary>
    public string DisplayName
    {
        get => _displayName;
        // Setting a different value saves the whole configuration list; SetProperty skips the
        // callback when the value is unchanged.
        set => SetProperty(ref _displayName, value, OnConfigurationChanged);
    }

    /// <summary>
    /// Gets or sets the request URI
    /// </summary>
    public string BaseUri
    {
        get => _baseUri;
        set => SetProperty(ref _baseUri, value, OnConfigurationChanged);
    }

    /// <summary>
    /// Gets or sets the user name
    /// </summary>
    public string UserName
    {
        get => _userName ?? "";
        // The name is lower-cased before storing, so "Alice" and "alice" compare equal and cause
        // no second save; a null value throws here.
        set => SetProperty(ref _userName, value.ToLower(), OnConfigurationChanged);
    }

    /// <summary>
    /// Gets or sets the password
    /// </summary>
    public string Password
    {
        get => _password ?? "";
        // The password is never persisted, so changing it raises PropertyChanged without calling
        // SaveConfiguration.
        set => SetProperty(ref _password, value);
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="service">The service the configuration resides</param>
    /// <param name="name">The name of the configuration</param>
    /// <param name="server">The server to connect to</param>
    /// <param name="user">The username to use</param>
    /// <param name="password">The password to use</param>
    public CloudConfig(CloudService service, string name, string server, string user, string password)
    {
        // Fields are assigned directly so that construction never triggers a save while the
        // service is still loading its list.
        _service = service;
        _password = password;
        _userName = user;
        _baseUri = server;
        _displayName = name;
    }

    /// <summary>
    /// Save configuration when changed 
    /// </summary>
    private void OnConfigurationChanged()
    {
        _service.SaveConfiguration();
    }

    /// <summary>
    /// Determine if configuration has required properties to log into cloud
    /// </summary>
    public bool HasCredentials()
    {
        // All three values must be non-blank; a getter that maps null to "" lets a never-set user
        // or password count as missing.
        return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(BaseUri);
    }

    /// <summary>
    /// Connects to the server that this config has been configured for
    /// </summary>
    public IClientApi Connect(string? impersonate = null)
    {
        // The impersonate argument is not used; every call builds a new client over this
        // configuration.
        return new RestClient(this);
    }

    /// <summary>
    /// Show <see cref="Views.Dialogs.CloudPropertiesDialog"/> dialog
    /// </summary>
    /// <returns></returns>
    public IDialogResult ShowPropertiesDialog()
    {
        return _service.ShowPropertiesDialog(this);
    }

    /// <summary>
    /// Show <see cref="Views.Dialogs.CloudLoginDialog"/> dialog
    /// </summary>
    /// <returns></returns>
    public IDialogResult ShowLoginDialog()
    {
        return _service.ShowLoginDialog(this);
    }
}
