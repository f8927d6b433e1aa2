/*
 * Connects unit-provided UI to core actions and stores the UI commands that each executable node
 * offers. UpdateUnitUi and ExecuteUiCommand just queue async commands, and their outcomes come
 * back through the matching On…Succeeded and On…Failed handlers. OnUpdateUnitUiSucceeded writes
 * the returned per-node command sets into state through SetExecutableNodeUiCommands. The UnitUi…
 * methods forward to existing document, node and file actions, while ExecuteTransaction replays a
 * batch of messages through the reducer onto one context.
 */
using System.Collections.Immutable;
using Brirotra;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core.Actions;
public static class UnitUiExtensibilityActions
{
    internal static ActionContext<State, Command> UpdateUnitUi(this ActionContext<State, Command> context, Project project, LinkResults linkResults)
    {
        // Hardware is read from state at the time the command is queued and travels with the
        // project and link results.
        return context.WithCommand(new Command.UpdateUnitUiAsync(project, context.State.Hardware, linkResults));
    }

    public static ActionContext<State, Command> OnUpdateUnitUiSucceeded(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        IImmutableDictionary<UnitId, IImmutableDictionary<NodeId, IImmutableSet<UiCommand>>> executableNodeUiCommands)
    {
        // Applies the returned command sets one unit at a time, each call working on the context
        // left by the previous one; an empty dictionary returns the context as it was.
        return executableNodeUiCommands.Aggregate(context, (ctx, kvp)
            => ctx.SetExecutableNodeUiCommands(projectId, kvp.Key, kvp.Value));
    }

    // ReSharper disable once UnusedParameter.Global
    public static ActionContext<State, Command> OnUpdateUnitUiFailed(this ActionContext<State, Command> context, ProjectId projectId, Exception exception)
    {
        return context;
    }

    // ReSharper disable once UnusedMember.Global
    internal static ActionContext<State, Command> ExecuteUiCommand(
        this ActionContext<State, Command> context,
        LinkResults linkResults,
        LinkedNodePath linkedNodePath,
        Node.Unit unitNode,
        UiCommand uiCommand)
    {
        return context.WithCommand(new Command.ExecuteUiCommandAsync(linkResults, linkedNodePath, unitNode, uiCommand));
    }

    // ReSharper disable UnusedMember.Global
    // ReSharper disable UnusedParameter.Global
    public static ActionContext<State, Command> OnExecuteUiCommandSucceeded(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId ownerUnitId,
        NodeId nodeId,
        UiCommand uiCommand)
    {
        return context;
    }

    public static ActionContext<State, Command> OnExecuteUiCommandFailed(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId ownerUnitId,
        NodeId nodeId,
        UiCommand uiCommand,
        Exception exception)
    {
        return context;
    }
    // ReSharper restore UnusedParameter.Global

    public static ActionContext<State, Command> ExecuteTransaction(this ActionContext<State, Command> context, IImmutableList<Message> messages)
    {
        // Folds the messages through Reducer.Update in list order, so each message sees the
        // context produced by the ones before it and the batch yields a single combined context.
        // An empty list returns the input context.
        return messages.Aggregate(context, Reducer.Update);
    }

    public static ActionContext<State, Command> OnUnitUiTransactionRecordingFailed(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId ownerUnitId,
        NodeId nodeId,
        Exception exception)
    {
        return context;
    }

    public static ActionContext<State, Command> UnitUiUpdateCompoundUnit(this ActionContext<State, Command> context, ProjectId projectId, Unit.Compound unit)
    {
        // The compound unit is handed to SetDocumentUnit exactly as the UI supplied it.
        return context.SetDocumentUnit(projectId, unit);
    }

    public static ActionContext<State, Command> UnitUiOverrideNodeInputParameterContract(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId ownerUnitId,
        NodeId nodeId,
        ParameterId parameterId,
        ParameterValueContract contract)
    {
        // Forwards every argument unchanged, so this entry point behaves exactly like a direct
        // OverrideNodeInputParameterContract call.
        return context.OverrideNodeInputParameterContract(projectId, ownerUnitId, nodeId, parameterId, contract);
    }

    public static ActionContext<State, Command> UnitUiSetOptionValue(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId ownerUnitId,
        NodeId nodeId,
        ParameterId parameterId,
        object? value)
    {
        // The value is passed on as object?, so any type check on it is left to
        // SetNodeOptionValue.
        return context.SetNodeOptionValue(projectId, ownerUnitId, nodeId, parameterId, value);
    }

    public static ActionContext<State, Command> UnitUiSaveNewUnitFile(this ActionContext<State, Command> context, ProjectId projectId, Unit.Compound unit, FileSystemPath filePath)
    {
        // This entry point always passes false as SaveNewUnit's last argument.
        return context.SaveNewUnit(projectId, unit, filePath, false);
    }

    public static ActionContext<State, Command> UnitUiOpenDocumentFile(this ActionContext<State, Command> context, FileSystemPath filePath)
    {
        // Opens the file with null as the second argument, which is fixed for every open started
        // from a unit UI.
        return context.OpenDocumentFile(filePath, null);
    }
}
