/*
 * Declares message records nested in the partial Message record, each carrying either one code
 * generation dialog setting or one graph edit. Each record passes its own tag value to the base
 * Message constructor.
 */
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core;

public abstract partial record Message {
    /// <summary>
    /// As sealed records, two messages are equal only when their type, base members and payload all
    /// match.
    /// </summary>
    public sealed record SetSkipCleanupInCodeGenerationDialog(bool SkipCleanup) : Message(_SetSkipCleanupInCodeGenerationDialogTag);

    public sealed record SetSparsityInCodeGenerationDialog(bool Sparsity) : Message(_SetSparsityInCodeGenerationDialogTag);

    public sealed record SetTargetPlatformInCodeGenerationDialog(CodeGenerationTargetPlatform TargetPlatform) : Message(_SetTargetPlatformInCodeGenerationDialogTag);

    public sealed record SetTfLiteMicroApiInCodeGenerationDialog(TfLiteApi Api) : Message(_SetTfLiteMicroApiInCodeGenerationDialogTag);

    public sealed record SetTimestampTrackingInCodeGenerationDialog(bool EnableTimestampTracking) : Message(_SetTimestampTrackingInCodeGenerationDialogTag);

    public sealed record SetUseCmsisInCodeGenerationDialog(bool UseCmsis) : Message(_SetUseCmsisInCodeGenerationDialogTag);

    /// <summary>
    /// The source connector id comes first and the target second.
    /// </summary>
    public sealed record AddConnectionToGraph(ConnectorId SourceConnectorId, ConnectorId TargetConnectorId) : Message(_AddConnectionToGraphTag);

    public sealed record AddDeviceNodeToGraph(NodeTemplate Template, double X, double Y) : Message(_AddDeviceNodeToGraphTag);
}
