using Prism.Dialogs;

using System.ComponentModel;

namespace MiveLia.Modules.NatrixCloud.Api;

/// <summary>
/// Raises PropertyChanged so bound views see edits to connection settings.
/// </summary>
public interface ICloudConfig : INotifyPropertyChanged
{
    string DisplayName { get; set; }
    string BaseUri { get; set; }
    string UserName { get; set; }
    string Password { get; set; }
    /// <summary>
    /// Tells callers whether stored credentials exist, so a login prompt can be skipped.
    /// </summary>
    bool HasCredentials();

    /// <summary>
    /// Connects to a cloud server
    /// </summary>
    /// <param name="impersonate">Optional, if not empty will impersonate another user</param>
    /// <returns>Cloudconnection object</returns>
    IClientApi Connect(string? impersonate = null);
    /// <summary>
    /// Both dialogs return a Prism dialog result, which callers check to see if the user confirmed.
    /// </summary>
    IDialogResult ShowPropertiesDialog();
    IDialogResult ShowLoginDialog();
}
