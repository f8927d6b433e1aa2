/*
 * Presents an image collection as a document, binding its session files and predefined labels
 * straight from the collection and everything else from the collection's node. Each property only
 * reads its binding's current value, and none of them writes back. The only command is the
 * inherited close command, so this view model shows the capture setup (folder, camera, settings,
 * file name template, file type, burst mode) without changing it.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Document;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.Documents
{
    public class ViperImageCollectionDocumentViewModel : DocumentViewModel
    {
        public ViperImageCollectionDocumentViewModel(
            DocumentId id,
            IObservable<ViperImageCollection> imageCollection,
            Action<Message> dispatch)
            : base(id, dispatch)
        {
            // Binds the session files as the image list.
            this.images = CreateOneWayBinding(imageCollection.Select(i => i.SessionFiles), nameof(Images));
            
            // Projects the node once so the seven node-based bindings below share one selector
            // rather than each reaching through the collection.
            IObservable<Drarelix.Viper.Model.Node.ImageCollection> node = imageCollection.Select(c => c.Node);
            // The title prefers the user-given name from the node's Info and falls back to
            // UnitName when that name is null; a node with UserName null and UnitName "Unit1"
            // shows "Unit1". The cast to Node is needed to reach Info.
            this.documentTitle = CreateOneWayBinding(node.Select(n => ((Node)n).Info.UserName ?? n.UnitName), nameof(DocumentTitle));
            this.imageFolderPath = CreateOneWayBinding(node.Select(n => n.TargetFolder.Path), nameof(ImageFolderPath));
            this.selectedCamera = CreateOneWayBinding(node.Select(n => n.SelectedCamera), nameof(SelectedCamera));
            this.selectedCameraSettings = CreateOneWayBinding(node.Select(n => n.SelectedCameraSettings), nameof(SelectedCameraSettings));
            this.fileNameTemplate = CreateOneWayBinding(node.Select(n => n.FileNameTemplate), nameof(FileNameTemplate));
            this.imageFileType = CreateOneWayBinding(node.Select(n => n.FileType), nameof(ImageFileType));
            this.cameraBurstMode = CreateOneWayBinding(node.Select(n => n.BurstMode), nameof(CameraBurstMode));
            // Labels come from the collection itself rather than from its node.
            this.predefinedLabels = CreateOneWayBinding(imageCollection.Select(n => n.PredefinedLabels), nameof(PredefinedLabels));
        }
        
        public IImmutableList<string> PredefinedLabels => predefinedLabels.Value;
        
        public CameraId? SelectedCamera => selectedCamera.Value;
        
        public CameraSettings SelectedCameraSettings => selectedCameraSettings.Value;
        
        public ImageFileType ImageFileType => imageFileType.Value;
        
        public IImmutableList<FileSystemPath> Images => images.Value;
        
        private readonly IReactiveOneWayBinding<IImmutableList<FileSystemPath>> images;
        
        public string ImageFolderPath => imageFolderPath.Value;
        
        public string FileNameTemplate => fileNameTemplate.Value;
        
        public string DocumentTitle => documentTitle.Value;
        
        private readonly IReactiveOneWayBinding<string> documentTitle;
        
        public bool CameraBurstMode => cameraBurstMode.Value;
        
        private readonly IReactiveOneWayBinding<string> imageFolderPath;
        
        private readonly IReactiveOneWayBinding<CameraId?> selectedCamera;
        
        private readonly IReactiveOneWayBinding<CameraSettings> selectedCameraSettings;
        
        private readonly IReactiveOneWayBinding<string> fileNameTemplate;
        
        private readonly IReactiveOneWayBinding<ImageFileType> imageFileType;
        
        private readonly IReactiveOneWayBinding<bool> cameraBurstMode;
        
        private readonly IReactiveOneWayBinding<IImmutableList<string>> predefinedLabels;
    }
}
