/*
 * Exposes an image collection node in the property grid: a read-only unit name, plus target
 * folder, file name template, file type, camera choice, camera settings and burst mode. Each
 * editable value is read from the node observable. When it is edited, it is turned into a Message
 * carrying key.NodeId and sent through dispatch. The two camera editors come from injected
 * factories. GetSortOrder puts the unit name and the base node fields first.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using GalnoZo.Embryo.ReactiveUI;
using Prism.Commands;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class ImageCollectionNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        /// <summary>
        /// One-way and two-way bindings over the node stream, each registered under the name of the
        /// property that reads it.
        /// </summary>
        readonly IReactiveOneWayBinding<string> unit;
        readonly IReactiveTwoWayBinding<FileSystemPath> target;
        readonly IReactiveTwoWayBinding<string> template;
        readonly IReactiveTwoWayBinding<bool> burst;

        public ImageCollectionNodePropertyGridViewModel(PropertyGridKey.Node key,
            IObservable<ImageCollection> node,
            IObservable<bool> isReadOnly,
            Func<NodeViewModel> createNodeViewModel,
            Func<CameraSelectionEditorViewModel> createCameraSelectionEditorViewModel,
            Func<CameraSettingsEditorViewModel> createCameraSettingsEditorViewModel,
            Action<Message> dispatch)
            : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {
            unit = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
            // Each edit callback builds a message from key.NodeId, the new value and true. A
            // change therefore reaches the model as a message and is not written here.
            target = CreateTwoWayBinding(node.Select(n => n.TargetFolder), f => dispatch(new Message.SetActiveDocumentImageCollectionNodeParentFolder(key.NodeId, f, true)), nameof(TargetFolder));
            template = CreateTwoWayBinding(node.Select(n => n.FileNameTemplate), s => dispatch(new Message.SetActiveDocumentImageCollectionNodeFileNameTemplate(key.NodeId, s, true)), nameof(FileNameTemplate));
            burst = CreateTwoWayBinding(node.Select(n => n.BurstMode), b => dispatch(new Message.SetActiveDocumentImageCollectionNodCameraBurstMode(key.NodeId, b, true)), nameof(BurstMode));

            // FileType is created through AddChildViewModel from a factory; the enum editor reads
            // the node's FileType and dispatches SetActiveDocumentImageCollectionNodeFileType on
            // change.
            FileType = AddChildViewModel(() =>
                EnumComboBoxEditorViewModel.Create(node.Select(n => n.FileType), t => dispatch(new Message.SetActiveDocumentImageCollectionNodeFileType(key.NodeId, t, true))));
            // The camera editors are built by the injected factories and receive no node stream
            // from this class.
            CameraSelection = AddChildViewModel(createCameraSelectionEditorViewModel);
            CameraSettings = AddChildViewModel(createCameraSettingsEditorViewModel);
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => unit.Value;

        [Category("File")]
        [DisplayName("Target folder")]
        [Editor(typeof(BrowseFolderEditor), typeof(PropertyEditor))]
        public FileSystemPath TargetFolder
        {
            get => target.Value;
            // Assigning hands the folder to the binding, whose callback dispatches
            // SetActiveDocumentImageCollectionNodeParentFolder. The getter keeps reading the
            // node's TargetFolder.
            set => target.Value = value;
        }

        [Category("File")]
        [DisplayName("Filename template")]
        [Description("Composite format string used to save new images, will apply two variables, an indexer and current DateTime:\r\n" +
                              "   {0} - Indexer\r\n" +
                              "   {1} - DateTime\r\n" +
                              "Example:\r\n   Image {0} {1:yyyy-MM-dd--HH-mm-ss}\r\n" +
                              "(https://learn.microsoft.com/en-us/dotnet/standard/base-types/composite-formatting)")]
        public string FileNameTemplate
        {
            get => template.Value;
            set => template.Value = value;
        }

        [Category("File")]
        [DisplayName("File type")]
        public EnumComboBoxEditorViewModel FileType { get; set; }

        [Category("Camera")]
        [DisplayName("Camera")]
        public CameraSelectionEditorViewModel CameraSelection { get; }

        [Category("Camera")]
        [DisplayName("Resolution")]
        public CameraSettingsEditorViewModel CameraSettings { get; }

        [Category("Camera")]
        [DisplayName("Burst mode")]
        [Description("Enabling burst mode allows you to capture one image per second.")]
        public bool BurstMode
        {
            get => burst.Value;
            set => burst.Value = value;
        }

        /// <summary>
        /// UnitName sorts first, then the base class's IsNodeEnabled and NodeUserName. Every other
        /// property gets 100, so, for example, TargetFolder and BurstMode tie and both follow those
        /// three.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(IsNodeEnabled) => 2,
                nameof(NodeUserName) => 3,
                _ => 100,
            };
        }
    }
}
