/*
 * View model for the consent dialog. OnDialogOpened loads the check box state from the
 * AllowOptionalTracking parameter, and the user changes it through the bound
 * EnableOptionalTracking property. The accept command then closes the dialog with OK and returns
 * the current value under the same key. OpenPrivacySettingsCommand sends and reads back that key,
 * so the parameter name must match on both sides.
 */
using System.Reflection;
using System.Windows.Input;

using MiveLia.Wpf.Utils;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Modules.Analytics.ViewModels.Dialogs;

[Obfuscation(Exclude = true)]
internal class UserConsentViewModel : BindableBase, IDialogAware
{
    private bool _enableOptionalTracking;
    public bool EnableOptionalTracking
    {
        get => _enableOptionalTracking;
        // SetProperty raises PropertyChanged only when the value actually changes, which keeps the
        // bound check box in step.
        set => SetProperty(ref _enableOptionalTracking, value);
    }

    public ICommand AcceptDialogCommand { get; }
    public ICommand OpenPrivacyPolicyLinkCommand { get; }

    public UserConsentViewModel()
    {
        AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        OpenPrivacyPolicyLinkCommand = new DelegateCommand(OpenPrivacyPolicyLink);
    }

    private void OpenPrivacyPolicyLink() => SystemBrowserHelper.OpenBrowser("https://developer.studio.example/legal/privacy-policy");
    /// <summary>
    /// The result always carries the current check box state, so the caller receives the choice
    /// even when the user left it unchanged.
    /// </summary>
    private void OnAcceptDialog() =>
        RaiseRequestClose(new DialogResult(ButtonResult.OK)
        {
            Parameters = new DialogParameters()
            {
                {
                    "AllowOptionalTracking", EnableOptionalTracking
                }
            }
        });
    public virtual void RaiseRequestClose(IDialogResult dialogResult) => RequestClose.Invoke(dialogResult);
    /// <summary>
    /// Closing is never blocked, whatever the check box shows.
    /// </summary>
    public bool CanCloseDialog() => true;
    public void OnDialogClosed() { }
    public void OnDialogOpened(IDialogParameters parameters) => EnableOptionalTracking = parameters.GetValue<bool>("AllowOptionalTracking");
    public string Title => "DEEPCRAFT™ Studio Experience Improvement";
    public DialogCloseListener RequestClose { get; }
}
