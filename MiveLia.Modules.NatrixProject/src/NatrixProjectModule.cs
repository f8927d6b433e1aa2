/*
 * Plugs the classic project editor and its dialogs into a Prism-based shell. Prism calls
 * RegisterTypes before OnInitialized. RegisterTypes adds the dialogs of two libraries and five
 * project dialogs to the container. OnInitialized then loads shared XAML templates, registers the
 * project document editor with the solution explorer, and maps the ".improj" extension to that
 * editor. The dialog names built here are the strings that view models pass when they open a
 * dialog, so the two must match exactly.
 */
using System;
using QuaneniaSoftware.Windows.Controls;
using Brirotra.Natrix.DatabaseControls;
using Brirotra.Natrix.LayerUIControls;
using MiveLia.Modules.NatrixProject.ViewModels.Dialogs;
using MiveLia.Modules.NatrixProject.Views.Dialogs;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;

namespace MiveLia.Modules.NatrixProject;

[Module(ModuleName = "NatrixProjectModule")]
public class NatrixProjectModule : IModule
{
    public void OnInitialized(IContainerProvider containerProvider)
    {
        var resourceService = containerProvider.Resolve<IResourceService>();
        // Loads the implicit data templates into the application resources, so that views for the
        // module's view models can be found by type.
        resourceService.AddResource("/Resources/ImplicitTemplates.xaml");

        var service = containerProvider.Resolve<ISolutionExplorerService>();
        // The GUID identifies this editor. The handle that comes back is needed by
        // SetFileAssociation below, so registration has to happen first.
        var editor = service.RegisterEditor(Guid.Parse("{8288E1CD-DE08-46E9-B16F-482389C4B304}"), "Classic Project View", typeof(ViewModels.Documents.ProjectDocumentViewModel));

        string extension = ".improj";
        string name = "Classic Project";
        // Only Source is passed on to the association, so the UseMonochrome setting is not carried
        // beyond this object.
        var image = new DynamicImage
        {
            Source = Images.FromResource("IconsExtra/Logo_64x.png", "MiveLia.Wpf"),
            UseMonochrome = false
        };
        service.SetFileAssociation(extension, name, image.Source, editor);
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        LayerUIControlsTool.RegisterDialogs(containerRegistry);
        DatabaseControlsTool.RegisterDialogs(containerRegistry);

        // Every dialog name below starts with this prefix. BuildStepViewModel opens
        // "/Modules/ModelModule/Dialogs/BuildStepPropertiesDialog" as a literal string, so
        // renaming the prefix or a dialog breaks that call.
        const string modelsDir = "/Modules/ModelModule/Dialogs";

        containerRegistry.RegisterDialog<ModelPropertiesDialog, ModelPropertiesDialogViewModel>($"{modelsDir}/ModelPropertiesDialog");
        containerRegistry.RegisterDialog<BuildPreprocessorTrackDialog, BuildPreprocessorTrackDialogViewModel>($"{modelsDir}/BuildPreprocessorTrackDialog");
        containerRegistry.RegisterDialog<ModelFactoryDialog, ModelFactoryDialogViewModel>($"{modelsDir}/ModelFactoryDialog");
        containerRegistry.RegisterDialog<BuildStepPropertiesDialog, BuildStepPropertiesDialogViewModel>($"{modelsDir}/BuildStepPropertiesDialog");
        containerRegistry.RegisterDialog<ImportModelDialog, ImportModelDialogViewModel>($"{modelsDir}/ImportModelDialog");
    }
}
