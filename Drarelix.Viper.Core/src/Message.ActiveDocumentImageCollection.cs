/*
 * Defines nested Message records that each name a node by NodeId and carry one value to set: a
 * camera, camera settings, a parent folder, a file-name template, a file type, a burst-mode flag
 * or an API input description. Each record passes its own tag constant to the Message base
 * constructor.
 */
namespace Drarelix.Viper.Core
{
    public abstract partial record Message
    {
        /// <summary>
        /// CameraId is nullable, so this message can carry no camera at all for the node.
        /// </summary>
        public sealed record SetActiveDocumentImageCollectionSelectedCamera(
                Model.HardwareDevices.Cameras.CameraId? CameraId,
                Model.NodeId NodeId,
                bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionSelectedCameraTag);

        public sealed partial record SetActiveDocumentImageCollectionCameraSettings : Message
        {
            /// <summary>
            /// Gives this record a three-value deconstruction in the order Settings, NodeId,
            /// UpdateImageCollectionDocuments, so var (settings, node, update) = message works as
            /// with the positional records.
            /// </summary>
            public void Deconstruct(
                out Model.HardwareDevices.Cameras.CameraSettings Settings,
                out Model.NodeId NodeId,
                out bool UpdateImageCollectionDocuments)
            {
                // The this qualifier is required because each out parameter shares its property's
                // name, and reading an unassigned out parameter would not compile.
                Settings = this.Settings;
                NodeId = this.NodeId;
                UpdateImageCollectionDocuments = this.UpdateImageCollectionDocuments;
            }
        }

        public sealed record SetActiveDocumentImageCollectionNodeParentFolder(
                Model.NodeId NodeId,
                Brirotra.FileSystemPath Path,
                bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionNodeParentFolderTag);

        public sealed record SetActiveDocumentImageCollectionNodeFileNameTemplate(
                Model.NodeId NodeId,
                string FileNameTemplate,
                bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionNodeFileNameTemplateTag);

        public sealed record SetActiveDocumentImageCollectionNodeFileType(
                Model.NodeId NodeId,
                Model.ImageFileType FileType,
                bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionNodeFileTypeTag);

        public sealed record SetActiveDocumentImageCollectionNodCameraBurstMode(
                Model.NodeId NodeId,
                bool BurstMode,
                bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionNodCameraBurstModeTag);

        public sealed partial record SetApiInputNodeDescription(
            Model.NodeId NodeId,
            string Description) : Message(_SetApiInputNodeDescriptionTag);
    }
}
