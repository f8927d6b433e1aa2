/*
 * Describes node-parameter endpoints, locating nodes by list index in templates and by NodeId in
 * connectors.
 */
namespace Drarelix.Viper.Model
{
    /// <summary>
    /// Being a record, two templates with the same four values compare equal.
    /// </summary>
    public record ConnectionTemplate(
        int SourceNodeIndex, ParameterId SourceParameterId,
        int TargetNodeIndex, ParameterId TargetParameterId
    );

    public readonly record struct ConnectorId(NodeId NodeId, ParameterId ParameterId)
    {
        public override string ToString() =>
            $"{NodeId}.{ParameterId}";
    }
}
