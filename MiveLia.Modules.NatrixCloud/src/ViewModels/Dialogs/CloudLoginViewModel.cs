/*
 * Signs the user in to one of the configured cloud services and hands the authenticated client
 * back to whoever opened the dialog. The selected config supplies the starting user name. Connect
 * and then Authenticate produce the client, which is returned under "Client". While a sign-in
 * runs, IsBusy disables Accept, and errors stay in the dialog as a message instead of closing it.
 * Field validation goes through IDataErrorInfo, and two extra commands open account pages in the
 * system browser.
 */
namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;

using System;
using System.ComponentModel;
using System.Linq;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;

internal class CloudLoginViewModel : Prism.Mvvm.BindableBase, Prism.Dialogs.IDialogAware, IDataErrorInfo
{
    private ICloudConfig _cloud;
    private readonly ICloudService _cloudService;

    private readonly ISystemDialogService _dialogService;
    private string _title;
    private string _password;
    private string _userName;
    private bool _isBusy;
    private string _message;
    private bool _hasError;

    public string Password { get => this._password; set => this.SetProperty(ref this._password, value); }
    public string UserName { get => this._userName; set => this.SetProperty(ref this._userName, value); }
    /// <summary>
    /// True only when more than one cloud is configured, so a single config needs no picker. The
    /// value is computed on each read and raises no change notification.
    /// </summary>
    public bool ShowCloudDropdown => this._cloudService.Clouds.Count() > 1;
    public bool IsBusy { get => this._isBusy; set => this.SetProperty(ref this._isBusy, value); }
    public bool HasError { get => this._hasError; set => this.SetProperty(ref this._hasError, value); }
    public string Message { get => this._message; set => this.SetProperty(ref this._message, value); }
    public System.Windows.Input.ICommand CancelDialogCommand { get; }
    public System.Windows.Input.ICommand AcceptDialogCommand { get; }
    public System.Windows.Input.ICommand NavigatePasswordResetCommand { get; }
    public System.Windows.Input.ICommand NavigateSignUpCommand { get; }
    public System.Collections.Generic.IEnumerable<ICloudConfig> Clouds => this._cloudService.Clouds;
    public ICloudConfig SelectedCloud
    {
        get => this._cloud;
        set
        {
            // SetProperty returns false for the same instance, so reselecting the current cloud
            // keeps any name typed since. Choosing another cloud replaces UserName with that
            // config's stored name, or with null when the selection is cleared.
            if (this.SetProperty(ref this._cloud, value))
            {
                this.UserName = value?.UserName;
            }
        }
    }

    public CloudLoginViewModel(
        ISystemDialogService dialogService,
        ICloudService cloudService)
    {
        this.Title = "DEEPCRAFT™ Studio Account";
        this._cloudService = cloudService;
        this._dialogService = dialogService;
        this.CancelDialogCommand = new Prism.Commands.DelegateCommand(this.OnCancelDialog);
        // ObservesProperty re-queries the can-execute delegate whenever IsBusy changes. Accept is
        // greyed out for the length of a sign-in and cannot start a second one.
        this.AcceptDialogCommand = new Prism.Commands.DelegateCommand(
                this.OnAcceptDialog,
                () => !this.IsBusy).ObservesProperty(() => this.IsBusy);
        this.NavigatePasswordResetCommand = new Prism.Commands.DelegateCommand(this.NavigatePasswordReset);
        this.NavigateSignUpCommand = new Prism.Commands.DelegateCommand(this.NavigateSignUp);
    }

    private void NavigateSignUp()
    {
        try
        {
            // The current user name is escaped and passed as a query value so the page can prefill
            // it. A null UserName makes EscapeDataString throw, and the catch turns that into an
            // error dialog.
            SystemBrowserHelper.OpenBrowser("https://account.studio.example/signup?user=" + System.Uri.EscapeDataString(this.UserName));
        }
        catch (Exception ex)
        {
            this._dialogService.ShowErrorDialog(ex.Message, System.Windows.MessageBoxButton.OK);
        }
    }

    private void NavigatePasswordReset()
    {
        try
        {
            // Same pattern as sign-up, but for the password reset page.
            SystemBrowserHelper.OpenBrowser("https://account.studio.example/request-password-reset?user=" + System.Uri.EscapeDataString(this.UserName));
        }
        catch (Exception ex)
        {
            this._dialogService.ShowErrorDialog(ex.Message, System.Windows.MessageBoxButton.OK);
        }
    }

    private async void OnAcceptDialog()
    {
        // Credentials are written to the selected config before connecting, so they persist even
        // if authentication then fails. With no selected cloud nothing is written, and Connect
        // below throws inside the try, so the failure shows as the error message.
        this._cloud?.UserName = this.UserName;
        this._cloud?.Password = this.Password;
        // Status fields are set before the first await. The view shows progress and clears an
        // earlier error right away.
        this.Message = "Connecting. Stand by...";
        this.IsBusy = true;
        this.HasError = false;
        try
        {
            var client = this.SelectedCloud.Connect();

            await client.Authenticate();

            var d = new Prism.Dialogs.DialogParameters { { "Client", client } };
            // The password is cleared only on success. After a failure it stays in the field so
            // the user can retry.
            this.Password = string.Empty;
            this
                .RaiseRequestClose(new Prism.Dialogs.DialogResult(Prism.Dialogs.ButtonResult.OK)
                {
                    Parameters = d
                });
        }
        catch (Exception ex)
        {
            // The exception text becomes the inline message and the dialog stays open.
            this.Message = ex.Message;
            this.HasError = true;
        }
        finally
        {
            // Runs on success and on failure alike, so Accept is re-enabled either way.
            this.IsBusy = false;
        }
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
        // A "Cloud" parameter preselects that config. Otherwise the first configured one is used,
        // or none when the list is empty.
        if (parameters.TryGetValue<ICloudConfig>("Cloud", out var cloud))
        {
            this.SelectedCloud = cloud;
        }
        else
        {
            this.SelectedCloud = this.Clouds.FirstOrDefault();
        }
    }

    /// <summary>
    /// An empty string means the column is valid; any other text is the message the view shows for
    /// that field. Only Password and UserName are checked, and both are rejected when blank or
    /// whitespace.
    /// </summary>
    public string this[string columnName]
        => columnName switch
        {
            "Password" when string.IsNullOrWhiteSpace(this.Password) => "Please specify a password",
            "UserName" when string.IsNullOrWhiteSpace(this.UserName) => "Please specify a user name",
            _ => "",
        };

    public string Error { get; }
}
