/*
 * Compiles C code and runs compiled code through the compilation service, each as a cancellable
 * background task keyed by a BackgroundTaskId. Success, failure and cancellation each become a
 * message carrying that id. Output text from the service is forwarded through context.Dispatch as
 * WriteToOutputWindow messages while the task is still running. Deleting a binary is a plain call
 * with no result message.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.Interop;
using Brirotra;
using System.Threading.Tasks;

public static class CCompilationEffects
{
    public static Task CompileCCodeAsync(
        EffectContext<ICCompilationService, Message> context,
        string code,
        IEnumerable<CodePackage> codePackages,
        BackgroundTaskId taskId)
    {
        return context.ExecuteWithCancellationAsync(
            taskId,
            (service, token) =>
                service.CompileCCodeAsync(code, codePackages, token, (m, e) => context.Dispatch(new Message.WriteToOutputWindow(m, e))),
            null,
            outputFilePath =>
                new Message.OnCompileCCodeSucceeded(taskId, outputFilePath),
            exception =>
                new Message.OnCompileCCodeFailed(taskId, exception),
            () =>
                new Message.OnCompileCCodeCancelled(taskId));
    }

    public static Task RunCodeAsync(
        EffectContext<ICCompilationService, Message> context,
        GraphExecutionContext executionContext,
        FileSystemPath serverPath,
        BackgroundTaskId taskId)
    {
        // The session is created synchronously from context.Service before the cancellable call
        // starts, so it exists before the run begins. The success message carries this session
        // rather than the run's result.
        var session = context.Service.CreateRunCCodeAsyncTask(executionContext, serverPath, (m, e) => context.Dispatch(new Message.WriteToOutputWindow(m, e)));

        return context.ExecuteWithCancellationAsync(
            taskId,
            (service, token) =>
                service.RunCCodeAsync(session, token),
            null,
            result =>
                new Message.OnRunCCodeSucceeded(taskId, session),
            exception =>
                new Message.OnRunCCodeFailed(taskId, exception),
            () =>
                new Message.OnRunCCodeCancelled(taskId));
    }

    public static void DeleteBinary(EffectContext<ICCompilationService, Message> context, FileSystemPath path)
    {
        context.Execute(
            service => service.DeleteBinary(path));
    }
}
