/*
 * Command that opens the user consent dialog pre-filled with the stored AllowOptionalTracking
 * value and writes the user's choice back to that setting. Writing the setting raises
 * SettingChanging, which AnalyticsModule uses to switch crash reporting on or off.
 */
using MiveLia.Shell.Api.Services;

using Prism.Dialogs;
using Prism.Ioc;

using System;
using System.Windows.Input;

namespace MiveLia.Modules.Analytics.Commands;

internal class OpenPrivacySettingsCommand : ICommand
{
    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter)
    {
        ISystemDialogService systemDialogService = ContainerLocator.Container.Resolve<ISystemDialogService>();

        DialogParameters dialogParameters = new()
        {
            {
                "AllowOptionalTracking", Properties.Settings.Default.AllowOptionalTracking
            }
        };
        // Any result other than OK leaves the setting unchanged, so dismissing the dialog without
        // accepting keeps the earlier choice.
        systemDialogService.ShowDialog(Constants.DialogNames.UserConsentDialog, dialogParameters, result =>
        {
            if (result.Result != ButtonResult.OK)
                return;
            bool allowOptionalTracking = result.Parameters.GetValue<bool>("AllowOptionalTracking");
            Properties.Settings.Default.AllowOptionalTracking = allowOptionalTracking;
        });
    }

    public event EventHandler? CanExecuteChanged;
}
