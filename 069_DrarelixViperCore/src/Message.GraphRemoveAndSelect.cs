using System.Collections.Immutable;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

// ReSharper disable ArrangeTypeMemberModifiers
namespace Drarelix.Viper.Core;

public abstract partial record Message
{
    public sealed partial record RemoveInputFromExpressionNode(NodeId NodeId, ParameterId ParameterId) : Message(94);
    public sealed partial record RemoveInputNodeValueContractOneOfOption(NodeId NodeId, int Index) : Message(95);
    public sealed partial record RemoveInvalidValueOverridesForSelectedNodes() : Message(96);
    public sealed partial record RemoveTestFromAssertNode(NodeId NodeId, int TestId) : Message(97);
    public sealed partial record ResetShowConnectorOverrides() : Message(98);
    public sealed partial record SaveCompoundUnit(DocumentId DocumentId) : Message(99);
    public sealed partial record SelectGraphElements(IImmutableSet<NodeId> NodeIds, IImmutableSet<ConnectionId> ConnectionIds) : Message(100);
    public sealed partial record SetActiveDocumentImageCollectionCameraSettings(CameraSettings Settings, NodeId NodeId, bool UpdateImageCollectionDocuments) : Message(101);
}
