/*
 * Closed family of task-state variants: an abstract base with five sealed nested records, so
 * callers can switch by type and each case carries only its own data.
 */
namespace Drarelix.Viper.Model;

using Brirotra;

public abstract record BackgroundTaskState
{
    public sealed record SaveRemoteServer(FileSystemPath ZipFilePath) : BackgroundTaskState;

    /// <summary>
    /// Three variants carry a GraphExecutionContext; this one also adds host, user, location and
    /// command line.
    /// </summary>
    public sealed record DeployAndRunRemoteServer(
        string Host,
        string User,
        string Location,
        string CommandLine,
        GraphExecutionContext GraphExecutionContext
    ) : BackgroundTaskState;

    public sealed record CompileLocalServer(GraphExecutionContext GraphExecutionContext) : BackgroundTaskState;

    public sealed record PreprocessData(GraphExecutionContext GraphExecutionContext) : BackgroundTaskState;

    public sealed record GenerateCode(FileSystemPath OutputDirectory, string OutputFileName) : BackgroundTaskState;
}
