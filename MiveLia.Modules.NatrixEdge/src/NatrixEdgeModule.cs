using MiveLia.Modules.NatrixEdge.ViewModels.Dialogs;
using MiveLia.Modules.NatrixEdge.ViewModels.Documents;
using MiveLia.Modules.NatrixEdge.Views;
using MiveLia.Modules.NatrixEdge.Views.Dialogs;
using MiveLia.Modules.NatrixEdge.Views.Documents;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;
using System;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.NatrixEdge
{
    /// <summary>
    /// MiveLia module for converting h5 Tensorflow models to edge formats.
    /// </summary>
    [Module(ModuleName = "NatrixEdgeModule")]
    public class NatrixEdgeModule : IModule
    {
        /// <inheritdoc/>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // This is a small hack to avoid code duplication of implicit templates.
            // Since properties of this module can be shared by other project files we are interested in,
            // we can allow instances from this module to request implicit templates from the root document.

            containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");

            // The solution explorer service is needed both to register the editor and to map the
            // file extension to it.
            var service = containerProvider.Resolve<ISolutionExplorerService>();
            // This fixed GUID identifies the editor, and the handle returned here ties the .h5
            // association below to it.
            var edge = service.RegisterEditor(Guid.Parse("{37D5CC5C-7CAB-48B6-B66D-5FE585FA6CE9}"), "Classic Edge View"
                , typeof(Hdf5DocumentViewModel));
            // This must come after RegisterEditor because it needs the returned handle; only the
            // ".h5" extension is mapped.
            service.SetFileAssociation(".h5", "TensorFlow Model", Images.FromResource("IconsVS/ModuleFile.png", "MiveLia.Wpf"), edge);
        }

        /// <inheritdoc/>
        public void RegisterTypes(IContainerRegistry container)
        {
            // Callers open a dialog by passing the exact name string used here to the dialog
            // service.
            container.RegisterDialog<EdgeReportDialog, EdgeReportDialogViewModel>("/Modules/NatrixEdge/Dialogs/EdgeReportDialog");
            container.RegisterDialog<QuantizationOptionsDialog, QuantizationOptionsDialogViewModel>("/Modules/NatrixEdge/Dialogs/QuantizationOptionsDialog");
            container.RegisterDialog<TestOptionsDialog, TestOptionsDialogViewModel>("/Modules/NatrixEdge/Dialogs/TestOptionsDialog");
            container.RegisterDialog<SyntiantEdgeDialog, SyntiantEdgeDialogViewModel>("/Modules/NatrixEdge/Dialogs/SyntiantEdgeDialog");
        }
    }
}
