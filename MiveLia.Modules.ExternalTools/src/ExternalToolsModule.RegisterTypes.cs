/*
 * Registers the external tools service as one shared instance and two dialogs, each paired with
 * its view model under a name from DialogNames, so callers can open them by that name.
 */
using Prism.Ioc;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Modules.ExternalTools.Constants;
using MiveLia.Modules.ExternalTools.Services;
using MiveLia.Modules.ExternalTools.ViewModels.Dialogs;
using MiveLia.Modules.ExternalTools.Views.Dialogs;

namespace MiveLia.Modules.ExternalTools
{
    public partial class ExternalToolsModule
    {
        /// <summary>
        /// Registers the service and the two dialogs it opens by name.
        /// </summary>
        /// <param name="containerRegistry">The container registry.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A singleton, so every resolve of IExternalToolsService returns the same
            // ExternalToolsService and shares its state.
            containerRegistry.RegisterSingleton<IExternalToolsService, ExternalToolsService>();
            containerRegistry.RegisterDialog<EnvironmentVariablesDialog, EnvironmentVariablesViewModel>(DialogNames.EnvironmentVariablesDialog);
            containerRegistry.RegisterDialog<RunCommandDialog, RunCommandDialogViewModel>(DialogNames.RunCommandDialog);
        }
    }
}
