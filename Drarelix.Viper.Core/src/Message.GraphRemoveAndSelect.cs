using System.Collections.Immutable;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

// ReSharper disable ArrangeTypeMemberModifiers
namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record RemoveInputFromExpressionNode(NodeId NodeId, ParameterId ParameterId) : Message(_RemoveInputFromExpressionNodeTag);
    public sealed partial record RemoveInputNodeValueContractOneOfOption(NodeId NodeId, int Index) : Message(_RemoveInputNodeValueContractOneOfOptionTag);
    public sealed partial record RemoveInvalidValueOverridesForSelectedNodes() : Message(_RemoveInvalidValueOverridesForSelectedNodesTag);
    public sealed partial record RemoveTestFromAssertNode(NodeId NodeId, int TestId) : Message(_RemoveTestFromAssertNodeTag);
    public sealed partial record ResetShowConnectorOverrides() : Message(_ResetShowConnectorOverridesTag);
    public sealed partial record SaveCompoundUnit(DocumentId DocumentId) : Message(_SaveCompoundUnitTag);
    public sealed partial record SelectGraphElements(IImmutableSet<NodeId> NodeIds, IImmutableSet<ConnectionId> ConnectionIds) : Message(_SelectGraphElementsTag);
    public sealed partial record SetActiveDocumentImageCollectionCameraSettings(CameraSettings Settings, NodeId NodeId, bool UpdateImageCollectionDocuments) : Message(_SetActiveDocumentImageCollectionCameraSettingsTag);
}
