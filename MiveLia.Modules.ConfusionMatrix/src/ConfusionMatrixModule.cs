/*
 * Prism module that, once initialized, carries user settings over from an earlier install, adds
 * its XAML resources and registers a confusion matrix editor bound to the .cm extension. All of
 * its work happens in OnInitialized; RegisterTypes adds nothing to the container.
 */
using MiveLia.Modules.ConfusionMatrix.Properties;
using MiveLia.Modules.ConfusionMatrix.ViewModels;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;
using System;

namespace MiveLia.Modules.ConfusionMatrix
{
    [Module(ModuleName = "ConfusionMatrixModule")]
    [ModuleDependency("SyntaxEditorModule")]
    public class ConfusionMatrixModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // UpgradeRequired defaults to true, so it is only true in fresh user settings. Upgrade
            // copies the earlier values in, and saving false stops this from running again.
            if (Settings.Default.UpgradeRequired)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
            }

            IResourceService resourceService = containerProvider.Resolve<IResourceService>();
            resourceService.AddResource("/Resources/ImplicitTemplates.xaml");

            ISolutionExplorerService solutionExplorerService = containerProvider.Resolve<ISolutionExplorerService>();

            IEditorConfiguration editorConfiguration = solutionExplorerService.RegisterEditor(new Guid("{72CCD5B1-5AFD-4806-B77C-211286E5C813}")
                , "Confusion Matrix Viewer"
                , typeof(ConfusionMatrixDocumentViewModel));

            // Files with the .cm extension open in the editor registered just above, shown with
            // the same icon the document uses.
            solutionExplorerService.SetFileAssociation(".cm", "Confusion Matrix", Images.FromResource("IconsVS/ExplodedPieChart.png"), editorConfiguration);

            Settings.Default.AutoSaveChanges();
        }

        public void RegisterTypes(IContainerRegistry container)
        { }
    }
}
