/*
 * Links a source connector to a target connector under an id, exposing each end's node and
 * parameter ids and printing as "[id] source -> target".
 */
using System.Collections.Immutable;

namespace Drarelix.Viper.Model;

public record Connection(ConnectionId Id, ConnectorId SourceConnectorId, ConnectorId TargetConnectorId)
{
    public override string ToString() => $"[{ Id }] { SourceConnectorId } -> { TargetConnectorId }";

    public NodeId SourceNodeId   => SourceConnectorId.NodeId;
    public ParameterId SourceParameterId => SourceConnectorId.ParameterId;

    public NodeId TargetNodeId   => TargetConnectorId.NodeId;
    public ParameterId TargetParameterId => TargetConnectorId.ParameterId;
}
