using MiveLia.Modules.TemplateBrowser.Api;
using MiveLia.Modules.TemplateBrowser.Constants;
using MiveLia.Modules.TemplateBrowser.Services;
using MiveLia.Modules.TemplateBrowser.ViewModels.Dialogs;
using MiveLia.Modules.TemplateBrowser.Views.Dialogs;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.TemplateBrowser
{
    /// <summary>
    /// Offers the New Project and New File dialogs and the templates they create from.
    /// </summary>
    [Module(ModuleName = "TemplateBrowserModule")]
    public class TemplateBrowserModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Created now so that other modules can add their file and project templates.
            containerProvider.Resolve<ITemplateBrowserService>();
        }

        public void RegisterTypes(IContainerRegistry container)
        {
            container.RegisterSingleton<ITemplateBrowserService, TemplateBrowserService>();
            container.RegisterDialog<NewProjectDialog, NewProjectDialogViewModel>(DialogNames.NewProjectDialog);
            container.RegisterDialog<NewFileDialog, NewFileDialogViewModel>(DialogNames.NewFileDialog);
        }
    }
}
