/*
 * Defines messages that change one setting of an image collection document: burst mode, file name
 * template, file type, target folder, selected camera or its settings, plus two data-free wizard
 * dialog messages. Each record hands its own tag to the Message base constructor and carries an
 * UpdateParentDocument flag.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Brirotra;

namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record SetImageCollectionDocumentCameraBurstMode
    {
        /// <summary>
        /// Outputs the values in the order Id, BurstMode, UpdateParentDocument, so `var (id, burst,
        /// update) = message;` or a positional pattern binds them in that order.
        /// </summary>
        public void Deconstruct(out DocumentId Id, out bool BurstMode, out bool UpdateParentDocument)
        {
            Id = this.Id;
            BurstMode = this.BurstMode;
            UpdateParentDocument = this.UpdateParentDocument;
        }
    }

    /// <summary>
    /// Positional parameters become init-only properties and a generated Deconstruct in the listed
    /// order.
    /// </summary>
    public sealed record SetImageCollectionDocumentFileNameTemplate(
        DocumentId Id,
        string FileNameTemplate,
        bool UpdateParentDocument)
        : Message(_SetImageCollectionDocumentFileNameTemplateTag);

    public sealed record SetImageCollectionDocumentFileType(
        DocumentId Id,
        ImageFileType FileType,
        bool UpdateParentDocument)
        : Message(_SetImageCollectionDocumentFileTypeTag);

    public sealed record SetImageCollectionDocumentTargetFolder(
        DocumentId Id,
        FileSystemPath Path,
        bool UpdateParentDocument)
        : Message(_SetImageCollectionDocumentTargetFolderTag);

    /// <summary>
    /// The nullable CameraId lets this message carry no camera.
    /// </summary>
    public sealed record SetImageCollectionNodeSelectedCamera(
        DocumentId DocumentId,
        CameraId? CameraId,
        bool UpdateParentDocument)
        : Message(_SetImageCollectionNodeSelectedCameraTag);

    public sealed record SetImageCollectionNodeSelectedCameraSettings(
        DocumentId DocumentId,
        CameraSettings Settings,
        bool UpdateParentDocument)
        : Message(_SetImageCollectionNodeSelectedCameraSettingsTag);

    /// <summary>
    /// Carries no data, so only its tag tells it apart.
    /// </summary>
    public sealed record CancelInNativeUnitWizardDialog() : Message(_CancelInNativeUnitWizardDialogTag);

    public sealed partial record CreateInNativeUnitWizardDialog() : Message(_CreateInNativeUnitWizardDialogTag);
}
