using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message {
    /// <summary>
    /// Each message type in this file passes its own number to the base record, running
    /// consecutively from 45 to 52.
    /// </summary>
    public sealed record SetSkipCleanupInCodeGenerationDialog(bool SkipCleanup) : Message(45);

    public sealed record SetSparsityInCodeGenerationDialog(bool Sparsity) : Message(46);

    public sealed record SetTargetPlatformInCodeGenerationDialog(CodeGenerationTargetPlatform TargetPlatform) : Message(47);

    public sealed record SetTfLiteMicroApiInCodeGenerationDialog(TfLiteApi Api) : Message(48);

    public sealed record SetTimestampTrackingInCodeGenerationDialog(bool EnableTimestampTracking) : Message(49);

    public sealed record SetUseCmsisInCodeGenerationDialog(bool UseCmsis) : Message(50);

    /// <summary>
    /// Order matters: the first connector is the source and the second the target.
    /// </summary>
    public sealed record AddConnectionToGraph(ConnectorId SourceConnectorId, ConnectorId TargetConnectorId) : Message(51);

    public sealed record AddDeviceNodeToGraph(NodeTemplate Template, double X, double Y) : Message(52);
}
