/*
 * Prism module start-up that migrates stored user settings, adds a privacy menu item and a
 * preferences panel, and keeps crash reporting in step with the AllowOptionalTracking setting.
 * OnInitialized first applies the saved value through EnableOrDisableServices. It then hooks
 * SettingChanging so that later changes go through EnableService or DisableService. Both helpers
 * act only when the setting name is AllowOptionalTracking, and each resolves the crash reporting
 * service from the container on every call. An application-started event is sent once the hook is
 * in place, and auto-saving of settings is set up last.
 */
using MiveLia.Modules.Analytics.Api;
using Prism.Ioc;
using Prism.Modularity;
using MiveLia.Modules.Analytics.Views;
using MiveLia.Wpf.Utils;
using System;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.ViewModels.Preferences;
using MiveLia.Modules.Analytics.Views.Preferences;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.Analytics;

[Module(ModuleName = nameof(AnalyticsModule))]
[ModuleDependency("CloudModule")]
public partial class AnalyticsModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        // UpgradeRequired defaults to True, so it is set whenever no stored value exists yet.
        // Upgrade pulls values from an earlier stored version, and the flag is then cleared and
        // saved so that later starts skip this block.
        if(Properties.Settings.Default.UpgradeRequired)
        {
            Properties.Settings.Default.Upgrade();
            Properties.Settings.Default.UpgradeRequired = false;
            Properties.Settings.Default.Save();
        }

        // The menu item is created at startup and added to the shell's main menu.
        Resolve<MenuManager>(containerProvider).Items.Add(Resolve<PrivacySettingsMenuItem>(containerProvider));
        containerProvider.Resolve<IPreferencesService>().Register<AnalyticsPreferencesView, AnalyticsPreferencesViewModel>();
        // Applies the saved consent once now, because the SettingChanging handler below only sees
        // later changes.
        EnableOrDisableServices(containerProvider);
        // SettingChanging fires before the new value is stored, so the handler reads args.NewValue
        // rather than the setting itself. For example, unticking consent passes false and disables
        // crash reporting, while changes to other settings return early.
        Properties.Settings.Default.SettingChanging += new System.Configuration.SettingChangingEventHandler((_, args) =>
        {
            if (args.SettingName != nameof(Properties.Settings.Default.AllowOptionalTracking))
                return;
            if ((bool)args.NewValue)
                EnableService(args.SettingName, containerProvider);
            else
                DisableService(args.SettingName, containerProvider);
        });

        // Resolved through the global ContainerLocator rather than the provider passed in; the ?.
        // skips the report when resolution yields null.
        ContainerLocator.Container
            .Resolve<IEventReportingService>()?.ReportEvent(new ApplicationStartedEvent(new ApplicationStartedEventArgs()));

        Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(2));
    }

    private static T Resolve<T>(IContainerProvider containerProvider) => containerProvider.Resolve<T>();

    /// <summary>
    /// Mirrors the SettingChanging handler for the start-up value: false disables crash reporting
    /// and true enables it.
    /// </summary>
    private void EnableOrDisableServices(IContainerProvider containerProvider)
    {
        if (Properties.Settings.Default.AllowOptionalTracking is false)
        {
            DisableService(nameof(Properties.Settings.Default.AllowOptionalTracking), containerProvider);
            return;
        }

        EnableService(nameof(Properties.Settings.Default.AllowOptionalTracking), containerProvider);
    }

    /// <summary>
    /// Only the AllowOptionalTracking name turns crash reporting on; any other name does nothing,
    /// and DisableService below follows the same rule.
    /// </summary>
    private void EnableService(string settingName, IContainerProvider containerProvider)
    {
        if (settingName == nameof(Properties.Settings.Default.AllowOptionalTracking))
            containerProvider.Resolve<ICrashReportingService>().ToggleEnabled(true);
    }

    private void DisableService(string settingName, IContainerProvider containerProvider)
    {
        if (settingName == nameof(Properties.Settings.Default.AllowOptionalTracking))
            containerProvider.Resolve<ICrashReportingService>().ToggleEnabled(false);
    }
}
