/*
 * Edits the name, server address and credentials of one cloud connection. The connection is either
 * an existing config passed in as "Cloud" or a new one that starts from default values. The form
 * works on copies held in its own properties, so cancelling leaves the config unchanged, while
 * accepting writes the values back and also returns them as dialog parameters. A test command
 * tries the entered values against the server without saving them, and shows the outcome in a
 * message box while the progress bar is visible.
 */
namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;

using System;
using System.ComponentModel;
using MiveLia.Modules.NatrixCloud.Properties;
using MiveLia.Modules.NatrixCloud.Services;
using MiveLia.Shell.Api.Services;

internal class CloudPropertiesViewModel : Prism.Mvvm.BindableBase, Prism.Dialogs.IDialogAware, IDataErrorInfo
{
    private readonly ISystemDialogService _dialogService;
    private Api.ICloudConfig _config;
    private string _title;
    private string _password;
    private string _userName;
    private string _server;
    private string _displayName;
    private bool _showProgressBar;

    public string Password { get => this._password; set => this.SetProperty(ref this._password, value); }
    public string UserName { get => this._userName; set => this.SetProperty(ref this._userName, value); }
    public string Server { get => this._server; set => this.SetProperty(ref this._server, value); }
    public string DisplayName { get => this._displayName; set => this.SetProperty(ref this._displayName, value); }
    public bool ShowProgressBar { get => this._showProgressBar; set => this.SetProperty(ref this._showProgressBar, value); }
    public System.Windows.Input.ICommand CancelDialogCommand { get; }
    public System.Windows.Input.ICommand AcceptDialogCommand { get; }
    public System.Windows.Input.ICommand TestConnectionCommand { get; }

    public CloudPropertiesViewModel(ISystemDialogService dialogService)
    {
        this.Title = "Cloud Properties";
        this._dialogService = dialogService;
        this.CancelDialogCommand = new Prism.Commands.DelegateCommand(this.OnCancelDialog);
        this.AcceptDialogCommand = new Prism.Commands.DelegateCommand(this.OnAcceptDialog);
        this.TestConnectionCommand = new Prism.Commands.DelegateCommand(this.TestConnection);
    }

    private async void TestConnection()
    {
        this.ShowProgressBar = true;
        try
        {
            // A throwaway client is built from the form's current values, not from the saved
            // config. It is disposed when the try block is left.
            using var api = new RestClient(this.DisplayName, this.Server, this.UserName);
            var result = await api.TestConnection(this.UserName, this.Password, this.Server);
            // Comparing with true treats any result other than true as unknown credentials.
            if (result == true)
            {
                this._dialogService.ShowInfoDialog("Connection to Cloud Service is established!", System.Windows.MessageBoxButton.OK);
            }
            else
            {
                this._dialogService.ShowWarningDialog("Unknown credentials!", System.Windows.MessageBoxButton.OK);
            }
        }
        catch (System.Net.Http.HttpRequestException)
        {
            this.ShowErrorDialog("Failed to connect to Cloud Service.\nCheck your connection or the provided cloud URL.");
        }
        catch (Exception ex)
        {
            this.ShowErrorDialog(ex.Message);
        }
        finally
        {
            // Also clears the bar after the info and warning paths, which do not go through
            // ShowErrorDialog.
            this.ShowProgressBar = false;
        }
    }

    /// <summary>
    /// Hides the progress bar before the modal error box opens, so the bar is not left running
    /// behind the message. The finally block then sets it false again, which is harmless.
    /// </summary>
    private void ShowErrorDialog(string msg)
    {
        this.ShowProgressBar = false;
        this._dialogService.ShowErrorDialog(msg, System.Windows.MessageBoxButton.OK);
    }

    private void OnAcceptDialog()
    {
        // With no config passed in there is nothing to update, and the caller relies on the
        // returned parameters instead.
        if (this._config != null)
        {
            this._config.UserName = this.UserName;
            this._config.Password = this.Password;
            this._config.BaseUri = this.Server;
            this._config.DisplayName = this.DisplayName;
        }

        // Returned in both cases, so a caller that opened the dialog without a config can build a
        // new one from these four values.
        var d = new Prism.Dialogs.DialogParameters
        {
            { "DisplayName", this.DisplayName },
            { "UserName", this.UserName },
            { "Password", this.Password },
            { "Server", this.Server },
        };
        this
            .RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.OK)
            {
                Parameters = d
            });
    }

    private void OnCancelDialog()
        => this.RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.Cancel));

    public virtual void RaiseRequestClose(Prism.Dialogs.IDialogResult dialogResult)
        => this.RequestClose.Invoke(dialogResult);

    public string Title { get => this._title; set => this.SetProperty(ref this._title, value); }
    public Prism.Dialogs.DialogCloseListener RequestClose { get; }
    public bool CanCloseDialog() => true;
    public void OnDialogClosed()
    { }
    public void OnDialogOpened(Prism.Dialogs.IDialogParameters parameters)
    {
        // TryGetValue writes straight into _config. When the key is missing, _config becomes null,
        // and accept later skips the write-back.
        if (parameters.TryGetValue<Api.ICloudConfig>("Cloud", out this._config))
        {
            this.UserName = this._config.UserName;
            this.Password = this._config.Password;
            this.Server = this._config.BaseUri;
            this.DisplayName = this._config.DisplayName;
        }
        else
        {
            this.UserName = string.Empty;
            this.Password = string.Empty;
            // A new connection starts from the default server and name in the module's resources,
            // with empty credentials.
            this.Server = Resources.DefaultCloudUri;
            this.DisplayName = Resources.DefaultCloudName;
        }
    }

    /// <summary>
    /// Same convention as the login dialog: an empty string means valid. The password is not
    /// checked here, so a blank password is accepted.
    /// </summary>
    public string this[string columnName]
        => columnName switch
        {
            "UserName" when string.IsNullOrWhiteSpace(this.UserName) => "Please specify a user name",
            "Server" when string.IsNullOrWhiteSpace(this.Server) => "Please specify a Server",
            "DisplayName" when string.IsNullOrWhiteSpace(this.DisplayName) => "Please specify a Name",
            _ => "",
        };

    public string Error { get; }
}
