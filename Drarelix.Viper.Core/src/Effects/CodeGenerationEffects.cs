/*
 * Generates code for a unit from a project and hardware setup as a cancellable background task,
 * then writes the generated files to disk in a separate step. Generation streams output text as
 * WriteToOutputWindow messages. On success, the result is split into its code files, graph
 * execution context and referenced packages, each keyed by the task id.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Brirotra;
using System.Collections.Immutable;
using System.Threading.Tasks;

public static class CodeGenerationEffects
{
    public static Task GenerateCodeAsync(
        EffectContext<ICodeGenerationService, Message> context,
        Project project,
        Drarelix.Viper.Model.HardwareDevices.Hardware hardware,
        Unit unit,
        CodeGenerationConfig config,
        string outputFileName,
        FileSystemPath? outputDirectory,
        BackgroundTaskId taskId)
    {
        // The unit must be a Unit.Compound. The cast sits inside the service delegate, so another
        // unit kind throws when the task runs, not when this method is called. A null
        // outputDirectory is passed through unchanged.
        return context.ExecuteWithCancellationAsync(
            taskId,
            (service, token) =>
                service.GenerateCodeAsync(project, hardware, (Unit.Compound)unit, config, outputFileName, outputDirectory, (m, e) => context.Dispatch(new Message.WriteToOutputWindow(m, e)), token),
            null,
            result =>
                new Message.OnGenerateCodeSucceeded(taskId, result.CodeFiles, result.GraphExecutionContext, result.ReferencedPackages),
            exception =>
                new Message.OnGenerateCodeFailed(taskId, exception),
            () =>
                new Message.OnGenerateCodeCancelled(taskId));
    }

    public static Task SaveCodeFilesAsync(
        EffectContext<ICodeGenerationService, Message> context,
        FileSystemPath outputDirectory,
        string outputFileName,
        IImmutableList<CodeFile> codeFiles,
        BackgroundTaskId taskId)
    {
        // Saving is not cancellable; the task id only tags the resulting file paths or the
        // exception.
        return context.ExecuteAsync(
            service => service.SaveCodeFilesAsync(outputDirectory, outputFileName, codeFiles),
            null,
            filePaths => (Message)new Message.OnSaveCodeFilesSucceeded(taskId, filePaths),
            exception => (Message)new Message.OnSaveCodeFilesFailed(taskId, exception));
    }
}
