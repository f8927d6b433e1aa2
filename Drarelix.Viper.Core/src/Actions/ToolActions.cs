/*
 * Opens and closes tool panels and loads the built-in unit libraries behind the node explorer.
 * OpenNodeExplorer starts a background task, queues a library load command carrying that task's
 * id, and adds the NodeExplorer tool at once without waiting for the load. When the load finishes,
 * OnLoadBuiltInUnitLibrariesSucceeded merges the results into state, rebuilds the node library
 * with the current feature flags and completes the same task. Open tools live in state.Tools,
 * keyed by ToolId.
 */
using Brirotra;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using System.Collections.Immutable;
namespace Drarelix.Viper.Core.Actions;

public static class ToolActions
{
    /// <summary>
    /// Names sent with every load request from OpenNodeExplorer, alongside an empty list of extra
    /// file paths.
    /// </summary>
    private static readonly string[] BuiltInLibraryNames =
    [
        "Drarelix.Units.Base",
        "Drarelix.Units.Math",
        "Drarelix.Units.Io",
        "Drarelix.Units.Signal",
        "Drarelix.Units.TensorFlow",
        "Drarelix.Units.TensorFlowLite",
        "Drarelix.Units.KerasModel",
        "Drarelix.Units.Metaware",
        "MiveLia.Modules.DataTrack.Unit",
        "MiveLia.Modules.LabelTrack.Unit",
        "MiveLia.Modules.LiveVideoTrack.Unit",
        "MiveLia.Modules.BoundingBoxTrack.Unit"
    ];

    internal static ActionContext<State, Command> OpenNodeExplorer(this ActionContext<State, Command> context)
    {
        // StartNewTask hands back the new task id through out, so it must run before WithCommand,
        // which embeds that id in the load command so the success handler can complete the right
        // task.
        var context1 = context.StartNewTask(
            "Loading Node Library",
            "Loading Library",
            null,
            out var taskId)
            .WithCommand(new Command.LoadBuiltInUnitLibrariesAsync(BuiltInLibraryNames.ToImmutableArray(), ImmutableList<FileSystemPath>.Empty, taskId));
        return context1.OpenTool(id => new Tool.NodeExplorer(id));
    }


    public static ActionContext<State, Command> OnLoadBuiltInUnitLibrariesSucceeded(this ActionContext<State, Command> context, BackgroundTaskId taskId, IImmutableList<UnitLibrary> loadedUnitLibraries)
    {
        var state = context.State;
        // SetItems adds or replaces entries keyed by file name without extension, so a reloaded
        // library replaces its old entry and earlier libraries missing from this result are kept.
        // Loaded libraries that are not built-in are dropped here.
        var builtInUnitLibraries = state.BuiltInUnitLibraries.SetItems(loadedUnitLibraries.Where(lib => lib.IsBuiltIn).ToImmutableDictionary(lib => lib.LibraryPath.NameWithoutExtension, lib => lib));
        // Rebuilt with both feature flags read from state, matching the setters in the settings
        // actions.
        var builtInNodeLibrary = builtInUnitLibraries.Select(x => x.Value)
                                                     .Aggregate(NodeLibrary.Empty.AddBuiltInNodes(), (nodeLib, lib) => nodeLib.AddUnitLibrary(lib, state.ExperimentalFeaturesEnabled, state.DevelopmentFeaturesEnabled));
        if (state.DevelopmentFeaturesEnabled)
            builtInNodeLibrary = builtInNodeLibrary.AddDevelopmentNodes();

        // Flattens the units of every built-in library, old and new, into one dictionary that
        // replaces BuiltInLibraryUnits wholesale.
        var builtInUnits = builtInUnitLibraries.Values.SelectMany(lib => lib.Units).ToImmutableDictionary();
        var state1 = state with
        {
            BuiltInLibraryUnits = builtInUnits,
            BuiltInUnitLibraries = builtInUnitLibraries,
            BuiltInNodeLibrary = builtInNodeLibrary
        };
        var context1 = context.WithState(state1);
        return context1.CompleteTask(taskId);
    }

    private static ActionContext<State, Command> OpenTool<TTool>(this ActionContext<State, Command> context, Func<ToolId, TTool> createNewTool)
        where TTool : Tool
    {
        var state = context.State;
        // Next number is one past the largest Id among all open tools of any type, or 1 when none
        // are open; for example, open ids 1 and 4 give 5. Gaps below the maximum are not reused.
        var nextToolId = state.Tools.Ids.Any() ? state.Tools.Ids.MaxBy(i => i.Id)!.Id + 1 : 1;
        var toolId = new ToolId(typeof(TTool).Name, nextToolId);
        var tool = createNewTool(toolId);
        var state1 = state with { Tools = state.Tools.Add(toolId, tool) };
        return context.WithState(state1);
    }

    public static ActionContext<State, Command> CloseTool(this ActionContext<State, Command> context, ToolId toolId)
    {
        var state = context.State;
        // Removing the tool with the highest Id lets the next OpenTool call issue that number
        // again, since numbering is derived from the tools still open.
        var state1 = state with { Tools = state.Tools.Remove(toolId) };
        return context.WithState(state1);
    }
}
