/*
 * Runs multi-step background jobs as chains of state changes on an ActionContext. Each Start
 * method registers a BackgroundTask whose state record names the job kind, then issues a command
 * tagged with the new task id. The On handlers take each step's outcome for that id, look the task
 * up again, and use its state record to issue the next command, open a document, or complete the
 * task. Failures complete the task and show the exception message, and a cancelled task is
 * completed instead of continued. Every change this code makes to the task collection goes through
 * StartNewTask, UpdateTask and CompleteTask.
 */
using GalnoZo.Embryo.Core;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api.Interop;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core.Actions;

public static class BackgroundTaskActions
{
    /// <summary>
    /// Chain: generate code for a network server on host and firstPort, package the files into
    /// zipFilePath, then complete. Output name and directory are null in the command because the
    /// zip path travels on the task state instead.
    /// </summary>
    internal static ActionContext<State, Command> StartNewSaveRemoteServerTask(this ActionContext<State, Command> context, Project project, Unit.Compound unit, string host, int firstPort, FileSystemPath zipFilePath)
    {
        var ipcConfig = new IpcConfig.Network(host, firstPort);
        var taskState = new BackgroundTaskState.SaveRemoteServer(zipFilePath);
        var codeGenerationConfig = new CodeGenerationConfig.Runner(ipcConfig, project.ProjectDefinition.UseCmsis, false, context.State.UserSettings.GraphUxExecutionProfile);
        var newContext = context.StartNewTask("Saving Remote Server", "Compiling Remote Server...", taskState, out var taskId);
        return newContext.WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, null, null, taskId));
    }

    /// <summary>
    /// The chain is generate, then deploy (skipped without a command line), then open a live
    /// session on success.
    /// </summary>
    internal static ActionContext<State, Command> StartNewDeployAndRunRemoteServerTask(this ActionContext<State, Command> context, Project project, Unit.Compound unit, string host, int firstPort, string user, string location, string commandLine)
    {
        // The last argument is the execution context slot, left null until generation succeeds and
        // OnGenerateCodeSucceeded fills it.
        var ipcConfig = new IpcConfig.Network(host, firstPort);
        var taskState = new BackgroundTaskState.DeployAndRunRemoteServer(host, user, location, commandLine, null);
        var codeGenerationConfig = new CodeGenerationConfig.Runner(ipcConfig, project.ProjectDefinition.UseCmsis, false, context.State.UserSettings.GraphUxExecutionProfile);
        var newContext = context.StartNewTask("Generating Timeline", "Generating Remote Server...", taskState, out var taskId);
        return newContext.WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, null, null, taskId));
    }

    /// <summary>
    /// Chain: generate a named-pipes server, compile its first C file, then open a live session on
    /// the compiled output in OnCompileCCodeSucceeded.
    /// </summary>
    internal static ActionContext<State, Command> StartNewCompileLocalServerTask(this ActionContext<State, Command> context, Project project, Unit.Compound unit)
    {
        var ipcConfig = new IpcConfig.NamedPipes();
        var taskState = new BackgroundTaskState.CompileLocalServer(null);
        var codeGenerationConfig = new CodeGenerationConfig.Runner(ipcConfig, project.ProjectDefinition.UseCmsis, false, context.State.UserSettings.GraphUxExecutionProfile);
        var newContext = context.StartNewTask("Generating Timeline", "Generating Local Server...", taskState, out var taskId);
        return newContext.WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, null, null, taskId));
    }

    /// <summary>
    /// Generates debug code for the unit next to its file and then opens the saved files, because
    /// the GenerateCode state routes success to SaveCodeFilesAsync and then to
    /// OnSaveCodeFilesSucceeded.
    /// </summary>
    internal static ActionContext<State, Command> OpenInspectGraphCodeTab(this ActionContext<State, Command> context, Project project, Unit.Compound unit, FileSystemPath unitFilePath)
    {
        var linkContext = project.LinkResults?.Contexts.GetValueOrDefault(new LinkedNodePath(unit.Id, null));
        // Without link results, or without a link context at the unit's root path, no task is
        // created and the context is returned unchanged.
        if (project.LinkResults == null || linkContext == null)
            return context;
        var ipcConfig = new IpcConfig.NamedPipes();
        // For a unit file at /a/b/graph.x this saves into /a/b under the name of graph.debug.
        var taskState = new BackgroundTaskState.GenerateCode(unitFilePath.ParentPath!.Value, unitFilePath.ChangeExtension(".debug").Name);
        // Unlike the other Runner configs in this code, the third argument is true here.
        var codeGenerationConfig = new CodeGenerationConfig.Runner(ipcConfig, project.ProjectDefinition.UseCmsis, true, context.State.UserSettings.GraphUxExecutionProfile);
        return context.StartNewTask("Generating Timeline Code for Inspection", "Generating Source Code", taskState, out var taskId)
            .WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, null, null, taskId));
    }

    /// <summary>
    /// Chain: generate with a PreProcessing config, compile the C file, then run it as a second
    /// task through StartNewPreprocessingTask.
    /// </summary>
    internal static ActionContext<State, Command> StartPreProcessingData(this ActionContext<State, Command> context, Project project, Unit.Compound unit)
    {
        var ipcConfig = new IpcConfig.NamedPipes();
        var taskState = new BackgroundTaskState.PreprocessData(null);
        var codeGenerationConfig = new CodeGenerationConfig.PreProcessing(ipcConfig, false);
        var newContext = context.StartNewTask("Pre-Processing Data", "Pre-Processing Data...", taskState, out var taskId);
        return newContext.WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, null, null, taskId));
    }

    /// <summary>
    /// The task state is the execution context itself, so no case in OnGenerateCodeSucceeded or
    /// OnCompileCCodeSucceeded matches it; the OnRunCCode handlers complete it by id alone.
    /// </summary>
    internal static ActionContext<State, Command> StartNewPreprocessingTask(this ActionContext<State, Command> context, GraphExecutionContext executionContext, FileSystemPath serverPath)
    {
        var newContext = context.StartNewTask("Pre-Processing Data", "Pre-Processing Data...", executionContext, out var taskId);
        return newContext.WithCommand(new Command.RunCodeAsync(executionContext, serverPath, taskId));
    }

    internal static ActionContext<State, Command> StartNewCodeGenerationTask(this ActionContext<State, Command> context, Project project, Unit.Compound unit, string outputFileName, FileSystemPath outputDirectory, CodeGenerationTargetPlatform targetPlatform, string cPrefix, bool enableTimestampTracking, bool useCmsis, TfLiteApi tfLiteApi, MetaWareOptions metaWareOptions, MlCoretoolsOptions mlCoretoolsOptions)
    {
        var taskState = new BackgroundTaskState.GenerateCode(outputDirectory, outputFileName);
        // outputFileName and outputDirectory go both into the task state and the command; the
        // state copy drives the SaveCodeFilesAsync step.
        var codeGenerationConfig = new CodeGenerationConfig.Api(targetPlatform, enableTimestampTracking, cPrefix, useCmsis, false, tfLiteApi, true, [], metaWareOptions, mlCoretoolsOptions, false);
        var newContext = context.StartNewTask( "Generating Code", "Generating...", taskState, out var taskId );
        return newContext.WithCommand(new Command.GenerateCodeAsync(project, context.State.Hardware, unit, codeGenerationConfig, outputFileName, outputDirectory, taskId));
    }

    /// <summary>
    /// Only marks the task; it stays in the list until a handler completes it. Success handlers
    /// check IsCancelled, so a step that finishes after cancelling ends the chain instead of
    /// starting the next step.
    /// </summary>
    public static ActionContext<State, Command> CancelBackgroundTask(this ActionContext<State, Command> context, BackgroundTaskId taskId)
    {
        var newContext = context.UpdateTask(taskId, t => t with { IsCancelled = true });
        return newContext.WithCommand(new Command.CancelBackgroundTask(taskId));
    }

    public static ActionContext<State, Command> OnGenerateCodeSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId, IImmutableList<CodeFile> codeFiles, GraphExecutionContext graphExecutionContext, IImmutableList<CodePackage> referencedPackages)
    {
        // A task that was already completed (for example by a failure handler) is gone, and the
        // outcome is ignored.
        if (!context.State.BackgroundTasks.TryGet(taskId, out var task))
            return context;
        // Cancelled tasks are removed here without issuing the follow-up command.
        if (task.IsCancelled)
            return context.CompleteTask(taskId);
        switch (task.State)
        {
            case BackgroundTaskState.SaveRemoteServer(var zipFilePath):
                return context.UpdateTask(taskId, t => t with { Description = "Saving Server Package..." })
                    .WithCommand(new Command.SaveRemoteServerAsync(codeFiles, zipFilePath, taskId));
            case BackgroundTaskState.DeployAndRunRemoteServer(var host, var user, var location, var commandLine, _) deployState:
                // The execution context is stored on the task state at this point because the
                // deploy-success handler reads it back from there. That handler does nothing if it
                // is still null.
                // Without a command line nothing is deployed: the session connects to the server
                // already running at the host.
                if (commandLine is null)
                    return context.UpdateTask(taskId, t => t with { State = deployState with { GraphExecutionContext = graphExecutionContext } })
                        .OnDeployAndRunRemoteServerSucceeded(taskId);
                return context.UpdateTask(taskId, t => t with { Description = "Deploying Server to Device...", State = deployState with { GraphExecutionContext = graphExecutionContext } })
                    .WithCommand(new Command.DeployAndRunRemoteServerAsync(codeFiles, host, user, location, commandLine, taskId));
            case BackgroundTaskState.CompileLocalServer compileState:
                // If the generated files contain no C file, the switch breaks and the context
                // comes back unchanged, leaving the task in the list.
                if (codeFiles.OfType<CodeFile.CFile>().FirstOrDefault() is not { } codeFile)
                    break;        
                return context.UpdateTask(taskId, t => t with { Description = "Compiling...", State = compileState with { GraphExecutionContext = graphExecutionContext } })
                    .WithCommand(new Command.CompileCCodeAsync(codeFile.Code, referencedPackages, taskId));
            case BackgroundTaskState.PreprocessData preprocessState:
                if (codeFiles.OfType<CodeFile.CFile>().FirstOrDefault() is not { } codeFile2)
                    break;        
                return context.UpdateTask(taskId, t => t with { Description = "Compiling...", State = preprocessState with { GraphExecutionContext = graphExecutionContext } })
                    .WithCommand(new Command.CompileCCodeAsync(codeFile2.Code, referencedPackages, taskId));
            // For the inspection and code-generation tasks, generation is followed by saving the
            // files under the stored directory and name.
            case BackgroundTaskState.GenerateCode(var outputDirectory, var outputFileName):
                return context.UpdateTask(taskId, t => t with { Description = "Saving..." })
                    .WithCommand(new Command.SaveCodeFilesAsync(outputDirectory, outputFileName, codeFiles, taskId));
        }
        // States that match no case, such as a preprocessing task whose state is an execution
        // context, fall through unchanged.
        return context;
    }
    public static ActionContext<State, Command> OnGenerateCodeFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnGenerateCodeCancelled(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    public static ActionContext<State, Command> OnRunCCodeSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId, IPreprocessingSession preprocessingSession) =>
        context.CompleteTask(taskId);

    public static ActionContext<State, Command> OnRunCCodeFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnRunCCodeCancelled(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    public static ActionContext<State, Command> OnSaveRemoteServerSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    public static ActionContext<State, Command> OnSaveRemoteServerFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnSaveRemoteServerCancelled(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    /// <summary>
    /// Does nothing unless the task still exists and holds a DeployAndRunRemoteServer state whose
    /// execution context is set. A cancelled task is only completed; otherwise a live.imsession
    /// document is opened on that context with no output file, and then the task is completed.
    /// </summary>
    public static ActionContext<State, Command> OnDeployAndRunRemoteServerSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.State.BackgroundTasks.TryGet(taskId, out var task) && task.State is BackgroundTaskState.DeployAndRunRemoteServer
        {
            GraphExecutionContext: { } graphExecutionContext
        } ? task.IsCancelled ? context.CompleteTask(taskId) : context.OpenViperSessionDocument("live.imsession", graphExecutionContext, null).CompleteTask(taskId) : context;

    public static ActionContext<State, Command> OnDeployAndRunRemoteServerFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnDeployAndRunRemoteServerCancelled(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    public static ActionContext<State, Command> OnCompileCCodeSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId, FileSystemPath outputFilePath)
    {
        // Same lookup and cancellation rules as OnGenerateCodeSucceeded.
        if (!context.State.BackgroundTasks.TryGet(taskId, out var task))
            return context;
        if (task.IsCancelled)
            return context.CompleteTask(taskId);
        switch (task.State)
        {
            // The local server opens a live session on the compiled file at outputFilePath.
            case BackgroundTaskState.CompileLocalServer
            {
                GraphExecutionContext: { } graphExecutionContext
            }:
                return context.OpenViperSessionDocument("live.imsession", graphExecutionContext, outputFilePath).CompleteTask(taskId);
            // The compiled file becomes the server path of a new task, which is created before
            // this one is completed. With task 4 as the only task, the new task gets id 5 and task
            // 4 is then removed.
            case BackgroundTaskState.PreprocessData
            {
                GraphExecutionContext: { } graphExecutionContext2
            }:
                return context.StartNewPreprocessingTask(graphExecutionContext2, outputFilePath).CompleteTask(taskId);
        }
        // A state without a stored execution context matches neither case and leaves the context
        // unchanged.
        return context;
    }

    public static ActionContext<State, Command> OnCompileCCodeFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnCompileCCodeCancelled(this ActionContext<State, Command> context, BackgroundTaskId taskId) =>
        context.CompleteTask(taskId);

    /// <summary>
    /// Completes the task first, then opens each saved file in list order except .dot files. An
    /// empty list only completes the task.
    /// </summary>
    public static ActionContext<State, Command> OnSaveCodeFilesSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId, IImmutableList<FileSystemPath> filePaths) =>
        filePaths
            .Where(x => x.Extension != ".dot")
            .Aggregate(context.CompleteTask(taskId), (ctx, path) =>
                ctx.OpenDocumentFile(path, null));

    public static ActionContext<State, Command> OnSaveCodeFilesFailed(this ActionContext<State, Command> context, BackgroundTaskId taskId, Exception exception) =>
        context.CompleteTask(taskId).ShowErrorDialog(exception.Message);

    /// <summary>
    /// taskState is typed as object so any state record, or an execution context, can be stored.
    /// </summary>
    internal static ActionContext<State, Command> StartNewTask(this ActionContext<State, Command> context, string title, string description, object taskState, out BackgroundTaskId taskId)
    {
        var state = context.State;
        var entities = state.BackgroundTasks;
        // Ids are one more than the highest id in use, or 1 when the list is empty. With ids 3 and
        // 7 present the new id is 8, and once every task is removed numbering restarts at 1.
        taskId = new BackgroundTaskId(entities.Ids.Any() ? entities.Ids.MaxBy(i => i.Id)!.Id + 1 : 1);

        var newTask = new BackgroundTask(taskId, title, description, null, true, false, taskState);
        var newState = state with { BackgroundTasks = entities.Add(taskId, newTask) };
        return context.WithState(newState);
    }

    internal static ActionContext<State, Command> UpdateTask(this ActionContext<State, Command> context, BackgroundTaskId taskId, Func<BackgroundTask, BackgroundTask> update)
    {
        var state = context.State;
        if (!state.BackgroundTasks.TryGet(taskId, out var task))
            return context;

        // When the updated task compares equal to the old one, the state is left as it was and the
        // same context is returned. A missing task makes the update a no-op as well.
        var newTask = update(task);
        if (newTask != task)
        {
            var newState = state with { BackgroundTasks = state.BackgroundTasks.Set(taskId, newTask) };
            return context.WithState(newState);
        }
        return context;
    }
        
    internal static ActionContext<State, Command> CompleteTask(this ActionContext<State, Command> context, BackgroundTaskId taskId)
    {
        var state = context.State;
        // Completing an id that is already gone is a no-op, so a late outcome after a failure or
        // cancellation does no harm.
        if (!state.BackgroundTasks.Entities.ContainsKey(taskId))
            return context;

        var newState = state with { BackgroundTasks = state.BackgroundTasks.Remove(taskId) };
        return context.WithState(newState);
    }
}
