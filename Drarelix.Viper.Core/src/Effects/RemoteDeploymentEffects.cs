/*
 * Delivers generated code files for a remote server in one of two ways: written into a zip file at
 * a given path, or deployed to a host where a command line is run. Both run as cancellable
 * background tasks. Each produces a succeeded, failed or cancelled message that carries the task
 * id, plus the exception on failure.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Brirotra;
using System.Collections.Immutable;
using System.Threading.Tasks;

public static class RemoteDeploymentEffects
{
    public static Task SaveRemoteServerAsync(
        EffectContext<IRemoteDeploymentService, Message> context,
        IImmutableList<CodeFile> codeFiles,
        FileSystemPath zipFilePath,
        BackgroundTaskId taskId)
    {
        return context.ExecuteWithCancellationAsync(
            taskId,
            (service, token) =>
                service.SaveRemoteServerAsync(codeFiles, zipFilePath, token),
            null,
            () => new Message.OnSaveRemoteServerSucceeded(taskId),
            exception => new Message.OnSaveRemoteServerFailed(taskId, exception),
            () => new Message.OnSaveRemoteServerCancelled(taskId));
    }

    public static Task DeployAndRunRemoteServerAsync(
        EffectContext<IRemoteDeploymentService, Message> context,
        IImmutableList<CodeFile> codeFiles,
        string host,
        string user,
        string location,
        string commandLine,
        BackgroundTaskId taskId)
    {
        return context.ExecuteWithCancellationAsync(
            taskId,
            (service, token) =>
                service.DeployAndRunRemoteServerAsync(codeFiles, host, location, user, commandLine, token),
            null,
            () => new Message.OnDeployAndRunRemoteServerSucceeded(taskId),
            exception => new Message.OnDeployAndRunRemoteServerFailed(taskId, exception),
            () => new Message.OnDeployAndRunRemoteServerCancelled(taskId));
    }
}
