/*
 * Loads a project as a background task through a chain of async commands, each answered by one of
 * these handlers. Starting the task requests the project files; success stores the result and
 * requests the unit libraries; library success builds the project and requests linking; link
 * success or failure completes the task, adds or reloads the project and opens the queued unit
 * files. LoadProjectTaskState, held in the task, carries each stage's output to the next stage.
 * Every handler finds the task by id and returns the context unchanged when the task is gone or
 * holds another state.
 */
using Drarelix.Viper.Model;
using GalnoZo.Embryo.Core;
using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core.Actions.Tasks;

public static class LoadProjectTaskActions
{
    internal static ActionContext<State, Command> StartNewLoadProjectTask(
        this ActionContext<State, Command> context,
        FileSystemPath projectFilePath,
        bool isReload)
    {
        // Result and project start null and the open queue empty; later stages fill them in.
        var state = new LoadProjectTaskState(projectFilePath, null, null, ImmutableArray<FileSystemPath>.Empty, isReload);
        return context
            .StartNewTask(
                title: "Loading Project",
                description: "Parsing Files...",
                state,
                out var taskId)
            .WithCommand(new Command.LoadProjectAsync(projectFilePath, taskId));
    }

    /// <summary>
    /// Unit files asked for while loading wait in the task and are opened only once the project has
    /// been added.
    /// </summary>
    internal static ActionContext<State, Command> QueueUnitFileToOpen(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        FileSystemPath unitFilePath)
    {
        // A request for a finished or different task is dropped.
        if (!context.State.BackgroundTasks.TryGet(taskId, out var taskBase) ||
            taskBase.State is not LoadProjectTaskState taskState)
            return context;

        // A path already queued is skipped, so each file opens once.
        if (taskState.UnitFilesToOpen.Contains(unitFilePath))
            return context;

        return context.UpdateTask(taskId, t => t with
        {
            State = taskState with { UnitFilesToOpen = taskState.UnitFilesToOpen.Add(unitFilePath) }
        });
    }

    /// <summary>
    /// The task ends without adding any project, and only the exception message is shown.
    /// </summary>
    public static ActionContext<State, Command> OnLoadProjectFailed(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        Exception exception)
        => context
            .CompleteTask(taskId)
            .ShowErrorDialog(exception.Message);

    /// <summary>
    /// Keeps the loaded files in the task and loads the unit libraries the project definition
    /// names; the project is built once they are in.
    /// </summary>
    public static ActionContext<State, Command> OnLoadProjectSucceeded(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        LoadProjectResult loadResult)
    {
        if (!context.State.BackgroundTasks.TryGet(taskId, out var taskBase) ||
            taskBase.State is not LoadProjectTaskState taskState)
            return context;

        var definition = loadResult.ProjectDefinition;
        // The result must be stored here, because the library handler returns unchanged when it is
        // missing.
        return context
            .UpdateTask(taskId, t => t with { State = taskState with { LoadProjectResult = loadResult } })
            .WithCommand(new Command.LoadUnitLibrariesAsync(definition.BuiltInLibraryNames, definition.CustomLibraryPaths, taskId));
    }

    /// <summary>
    /// Builds the project from the loaded files and libraries and links it. A unit whose id an
    /// earlier file already holds is kept as a duplicate of that file.
    /// </summary>
    public static ActionContext<State, Command> OnLoadUnitLibrariesSucceeded(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        IImmutableList<UnitLibrary> loadedUnitLibraries)
    {
        var state = context.State;
        // The property pattern also requires LoadProjectResult to be non-null.
        if (!state.BackgroundTasks.TryGet(taskId, out var taskBase) ||
            taskBase.State is not LoadProjectTaskState { LoadProjectResult: { } loadResult } taskState)
            return context;

        // Starts from the built-in nodes and adds each library in the order given, passing the
        // feature flags; development nodes are added after all libraries.
        var nodeLibrary = loadedUnitLibraries.Aggregate(NodeLibrary.Empty.AddBuiltInNodes(), (nodeLib, lib) => nodeLib.AddUnitLibrary(lib, state.ExperimentalFeaturesEnabled, state.DevelopmentFeaturesEnabled));
        if (state.DevelopmentFeaturesEnabled)
            nodeLibrary = nodeLibrary.AddDevelopmentNodes();

        var units = ImmutableDictionary<UnitId, Unit>.Empty;
        var unitPaths = ImmutableDictionary<UnitId, FileSystemPath>.Empty;
        var unitIdsByPath = ImmutableDictionary<FileSystemPath, UnitId>.Empty;
        // File states begin with the load errors; the loop below overwrites any path it also
        // loads, since SetItem replaces existing keys.
        var fileStates = loadResult.UnitFileLoadErrors.ToImmutableDictionary(e => e.Key, e => (UnitFileState)new UnitFileState.LoadError(e.Value));
        // Sorting paths ordinally makes the duplicate choice repeatable: if "a/x" and "b/x" both
        // hold unit U, "a/x" is kept and "b/x" becomes LoadedDuplicate, absent from the units,
        // unitPaths and unitIdsByPath maps.
        foreach (var (path, (unit, lastWriteTime)) in loadResult.ProjectUnits.OrderBy(u => u.Key.Path, StringComparer.Ordinal))
        {
            if (units.ContainsKey(unit.Id))
            {
                fileStates = fileStates.SetItem(path, new UnitFileState.LoadedDuplicate(lastWriteTime, unit));
                continue;
            }

            units = units.Add(unit.Id, unit);
            unitPaths = unitPaths.Add(unit.Id, path);
            unitIdsByPath = unitIdsByPath.Add(path, unit.Id);
            fileStates = fileStates.SetItem(path, new UnitFileState.Loaded(lastWriteTime));
        }

        var definition = loadResult.ProjectDefinition;
        var project = new Project(definition.Id, taskState.ProjectFilePath, definition, nodeLibrary, loadedUnitLibraries,
            loadedUnitLibraries.SelectMany(lib => lib.Units).ToImmutableDictionary(), units, unitPaths, unitIdsByPath, fileStates,
            ImmutableDictionary<UnitId, CompoundUnitDocumentState>.Empty, null, false, false, false);
        // The project is kept in the task so the link handlers can add it; linking uses the
        // current hardware.
        return context
            .UpdateTask(taskId, t => t with { State = taskState with { LoadedProject = project } })
            .WithCommand(new Command.LinkNewProjectAsync(project, state.Hardware, taskId));
    }

    public static ActionContext<State, Command> OnLoadUnitLibrariesFailed(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        Exception exception)
        => context
            .CompleteTask(taskId)
            .ShowErrorDialog(exception.Message);

    public static ActionContext<State, Command> OnLinkNewProjectSucceeded(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        LinkResults linkResults)
    {
        if (!context.State.BackgroundTasks.TryGet(taskId, out var taskBase))
            return context;

        if (taskBase.State is not LoadProjectTaskState taskState ||
            taskState.LoadedProject is not {} project)
            return context;

        // The task is completed first, then the project is added or, for a reload, passed to the
        // reload handler.
        var result = context.CompleteTask(taskId);
        if (taskState.IsReload)
        {
            result = result.OnProjectReloaded(project with { LinkResults = linkResults });
        }
        else
        {
            result = result.AddLoadedProject(project with { LinkResults = linkResults });
        }

        // The unit UI is refreshed from the link snapshot before queued files open.
        result = result.UpdateUnitUi(linkResults.ProjectSnapshot, linkResults);
        foreach (var unitFilePath in taskState.UnitFilesToOpen)
            result = result.OpenUnitFile(unitFilePath);

        return result;
    }

    public static ActionContext<State, Command> OnLinkNewProjectFailed(
        this ActionContext<State, Command> context,
        BackgroundTaskId taskId,
        Exception exception)
    {
        // A link failure still adds the project, marked NeedsLinking, but skips the unit UI update
        // and still opens the queued files.
        if (!context.State.BackgroundTasks.TryGet(taskId, out var taskBase))
            return context;

        if (taskBase.State is not LoadProjectTaskState taskState ||
            taskState.LoadedProject is not {} project)
            return context;

        var result = context.CompleteTask(taskId);
        if (taskState.IsReload)
        {
            result = result.OnProjectReloaded(project with { NeedsLinking = true });
        }
        else
        {
            result = result.AddLoadedProject(project with { NeedsLinking = true });
        }

        foreach (var unitFilePath in taskState.UnitFilesToOpen)
            result = result.OpenUnitFile(unitFilePath);

        return result;
    }

    /// <summary>
    /// Built up step by step: LoadProjectResult after the file load, LoadedProject after the
    /// library load.
    /// </summary>
    public sealed record LoadProjectTaskState(
        FileSystemPath ProjectFilePath,
        LoadProjectResult? LoadProjectResult,
        Project? LoadedProject,
        IImmutableList<FileSystemPath> UnitFilesToOpen,
        bool IsReload);
}
