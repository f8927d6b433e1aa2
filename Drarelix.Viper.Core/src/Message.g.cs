namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record SetAssertNodeErrorMessage;
    public sealed record SetAssertNodeExpressionText(Drarelix.Viper.Model.NodeId NodeId, int TestId, string ExpressionText): Message(_SetAssertNodeExpressionTextTag);
    public sealed record SetCompoundUnitDocumentImageCollectionCameraSettings(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, Drarelix.Viper.Model.HardwareDevices.Cameras.CameraSettings Settings, bool UpdateImageCollectionDocuments): Message(_SetCompoundUnitDocumentImageCollectionCameraSettingsTag);
    public sealed record SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, bool BurstMode, bool UpdateImageCollectionDocuments): Message(_SetCompoundUnitDocumentImageCollectionNodeCameraBurstModeTag);
    public sealed record SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, string FileNameTemplate, bool UpdateImageCollectionDocuments): Message(_SetCompoundUnitDocumentImageCollectionNodeFileNameTemplateTag);
    public sealed partial record SetCompoundUnitDocumentImageCollectionNodeFileType(Drarelix.Viper.Model.DocumentId DocumentId, Drarelix.Viper.Model.NodeId NodeId, Drarelix.Viper.Model.ImageFileType FileType, bool UpdateImageCollectionDocuments): Message(_SetCompoundUnitDocumentImageCollectionNodeFileTypeTag);
}
