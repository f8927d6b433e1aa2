/*
 * Pairs a graph execution context with an optional local server file path, and decides whether
 * another session can reuse it when both share the root unit and project ids.
 */
namespace Drarelix.Viper.Model;

using Brirotra;

public sealed record ViperSessionInfo(GraphExecutionContext GraphExecutionContext, FileSystemPath? LocalServerFilePath)
{
    public bool IsRecordingSupported => GraphExecutionContext.HasRecordingDevices || !LocalServerFilePath.HasValue;

    public bool IsUsableBy(ViperSessionInfo other, out FileSystemPath? oldLocalServerFilePath)
    {
        bool ret = GraphExecutionContext.RootUnitId == other.GraphExecutionContext.RootUnitId
                && GraphExecutionContext.ProjectId == other.GraphExecutionContext.ProjectId;
        // On a mismatch the out path is null rather than this session's path.
        oldLocalServerFilePath = ret ? LocalServerFilePath : null;
        return ret;
    }
}
