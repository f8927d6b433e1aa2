/*
 * Works out which UI commands each enabled node currently offers, and runs a chosen command.
 * UpdateUiAsync walks every node of every unit document and takes UiEvents from the resolved unit
 * for unit nodes or directly from .NET nodes. For each node it runs the optional update handler,
 * then keeps the open-node and context-menu commands whose can-execute check passes. Handlers and
 * commands are called through MethodRef values built from assembly, class and method names, and a
 * Task result is awaited. UiActionContext pairs a NodeUiStateSnapshot with the dispatch delegate,
 * and the snapshot resolves parameter values from link results, overrides or input defaults.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Build;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;

namespace Drarelix.Viper.Services;

public class UnitUiService : IUnitUiService
{
    public async Task<UpdateUiResult> UpdateUiAsync(Project project, Hardware hardware,
        LinkResults linkResults,
        Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> dispatchTransaction)
    {
        // Every document gets an entry keyed by its unit Id, even when no node in it offers a
        // command.
        var perDocumentResults = new Dictionary<UnitId, IImmutableDictionary<NodeId, IImmutableSet<UiCommand>>>();
        var unitResolver = new UnitResolver(project, hardware);
        foreach (var documentState in project.UnitDocumentStates.Values)
        {
            var documentResults = new Dictionary<NodeId, IImmutableSet<UiCommand>>();
            foreach (var node in documentState.Unit.Nodes)
            {
                if (node.Info.IsEnabled)
                {
                    // A unit node whose unit the resolver cannot find yields null and is skipped,
                    // as is any other node kind.
                    UiEvents? events = node switch
                    {
                        Node.Unit { UnitId: var nodeUnitId } and
                            { } unitNode => unitResolver.TryGetUnit<Unit>(nodeUnitId)?.Info.UiEvents,
                        Node.DotNet dotNet => dotNet.UiEvents,
                        _ => null
                    };
                    if (events != null)
                    {
                        // A document without a linked path falls back to a path built from the
                        // node's owner unit id.
                        var linkedNodePath = documentState.LinkedNodePath ?? new LinkedNodePath(node.Info.OwnerUnitId, null);
                        LinkContext? linkContext = null;
                        // linkResults may be null; linkContext then stays null, so parameter
                        // lookups skip connection values.
                        linkResults?.Contexts.TryGetValue(linkedNodePath, out linkContext);
                        var context = new UiActionContext(node, linkContext, unitResolver, dispatchTransaction);
                        var commands = await ExecutableUiCommands(events, context);
                        // Nodes with no executable commands are left out of the document's map.
                        if (commands.Any())
                        {
                            documentResults.Add(node.Id, commands.ToImmutableHashSet());
                        }
                    }
                }
            }
            perDocumentResults.Add(documentState.Unit.Id, documentResults.ToImmutableDictionary());
        }
        return new UpdateUiResult(perDocumentResults.ToImmutableDictionary());
    }

    private static async Task<HashSet<UiCommand>> ExecutableUiCommands(UiEvents events, 
        UiActionContext context)
    {
        if (events == null)
        {
            return new HashSet<UiCommand>();
        }

        var updateUiHandler = events.UpdateUiHandler;
        if (updateUiHandler is not null)
        {
            // The update handler is awaited before any can-execute check runs; a non-Task return
            // value is ignored.
            if (FromUpdateUiHandler(updateUiHandler).Execute(context) is Task task)
            {
                await task;
            }
        }

        var results = new HashSet<UiCommand>();

        var openNodeCommand = events.OpenNodeCommand;
        if (openNodeCommand is not null)
        {
            // A command without a can-execute method counts as executable; otherwise only a
            // boolean true result adds it, so null or any non-bool value excludes it.
            var executable = FromUiCommandCanExecute(openNodeCommand)?.Execute(context.StateSnapshot) ?? true;
            if (executable is bool and true)
            {
                results.Add(openNodeCommand);
            }
        }

        foreach (var contextMenuItem in events.NodeContextMenuItems)
        {
            var executable = FromUiCommandCanExecute(contextMenuItem.Command)?.Execute(context.StateSnapshot) ?? true;
            if (executable is bool and true)
            {
                results.Add(contextMenuItem.Command);
            }
        }

        return results;
    }

    public async Task ExecuteUiCommandAsync(LinkResults linkResults, LinkedNodePath linkedNodePath,
        Node.Unit unitNode, UiCommand uiCommand, Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> dispatchTransaction)
    {
        // Without a link context for this path the command is silently not run.
        if (!linkResults.Contexts.TryGetValue(linkedNodePath, out var linkContext))
        {
            return;
        }
        // The resolver is built from the project and hardware snapshots stored in the link
        // results, not from live state.
        var unitResolver = new UnitResolver(linkResults.ProjectSnapshot, linkResults.HardwareSnapshot);
        var context = new UiActionContext(unitNode, linkContext, unitResolver, dispatchTransaction);
        if (FromUiCommandExecute(uiCommand).Execute(context) is Task task)
        {
            await task;
        }
    }

    private static MethodRef? FromUiCommandCanExecute(UiCommand command)
    {
        if (command.CanExecuteMethodName == null)
        {
            return null;
        }
        return new MethodRef(command.AssemblyName, command.ClassName, command.CanExecuteMethodName);
    }

    private static MethodRef FromUiCommandExecute(UiCommand uiCommand)
    {
        return new MethodRef(uiCommand.AssemblyName, uiCommand.ClassName, uiCommand.ExecuteMethodName);
    }

    private static MethodRef FromUpdateUiHandler(UpdateUiHandler handler)
    {
        return new MethodRef(handler.AssemblyName, handler.ClassName, handler.MethodName);
    }

    /// <summary>
    /// Context handed to handler and command methods; it exposes the node snapshot and forwards
    /// transactions to the caller's dispatch delegate.
    /// </summary>
    private class UiActionContext : IUiActionContext
    {
        private readonly Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> _dispatchTransaction;

        public UiActionContext(Node node, LinkContext? linkContext, UnitResolver unitResolver,
            Action<INodeUiStateSnapshot, Action<INodeUiTransaction>> dispatchTransaction)
        {
            _dispatchTransaction = dispatchTransaction;
            StateSnapshot = new NodeUiStateSnapshot(node, linkContext, unitResolver);
        }

        public UnitId OwnerUnitId => StateSnapshot.Node.Info.OwnerUnitId;

        public NodeId NodeId => StateSnapshot.Node.Id;

        public INodeUiStateSnapshot StateSnapshot { get; }

        public void DispatchTransaction(Action<INodeUiTransaction> recordTransaction)
        {
            // Each dispatch passes this context's snapshot along with the caller's transaction
            // recorder; a null delegate makes it a no-op.
            _dispatchTransaction?.Invoke(StateSnapshot, recordTransaction);
        }
    }

    private class NodeUiStateSnapshot : INodeUiStateSnapshot
    {
        private readonly LinkContext? _linkContext;
        private readonly UnitResolver _unitResolver;

        /// <summary>
        /// Caches the owner compound unit after the first lookup.
        /// </summary>
        private Unit.Compound? _ownerUnit;

        public NodeUiStateSnapshot(Node node, LinkContext? linkContext, UnitResolver unitResolver)
        {
            Node = node;
            _linkContext = linkContext;
            _unitResolver = unitResolver;
        }

        /// <summary>
        /// Resolved lazily on first access, so nodes whose parameters are never read cost no owner
        /// lookup.
        /// </summary>
        public Unit.Compound OwnerUnit =>
            _ownerUnit ?? (_ownerUnit = UnitResolver.GetUnit<Unit.Compound>(Node.Info.OwnerUnitId));

        public Node Node { get; }

        public IUnitResolver UnitResolver => _unitResolver;

        /// <summary>
        /// Lookup order: connection value from the link context, then node overrides for unit or
        /// .NET nodes, then the input's default value; e.g. an unconnected parameter without
        /// override returns its contract's default and true.
        /// </summary>
        public bool TryGetRawParameterValue(ParameterId parameterId, out object value)
        {
            value = null;
            var connection = OwnerUnit?.Connections.GetConnectionsByTarget(Node.Id)
                .FirstOrDefault(c => c.TargetParameterId == parameterId);
            // A connection is used only when a link context exists; otherwise lookup falls through
            // to overrides.
            if (connection != null && _linkContext != null)
            {
                // The TryGetValue result is returned directly, so a connected parameter missing
                // from ConnectionValues gives false without checking overrides or defaults.
                return _linkContext.ConnectionValues.TryGetValue(connection.Id, out value);
            }
            if (Node is Node.Unit linkableUnitNode && 
                linkableUnitNode.ParameterValueOverrides.TryGet(parameterId, out value))
            {
                return true;
            }
            if (Node is Node.DotNet linkableDotNetNode && 
                linkableDotNetNode.ParameterValueOverrides.TryGet(parameterId, out value))
            {
                return true;
            }
            // The linked node path, when present, is passed so the input is looked up in the
            // linked context.
            var inputParameter = Node.FindInput(parameterId, _unitResolver.Project, _unitResolver.Hardware, _linkContext?.LinkedNodePath);
            if (inputParameter != null)
            {
                value = inputParameter.ValueContract.GetDefaultValue();
                return true;
            }
            return false;
        }

        public bool TryGetParameterValue<T>(ParameterId parameterId, [MaybeNullWhen(false)] out T value)
        {
            value = default;
            // A raw value of the wrong type gives false with value left at default, even though a
            // value was found.
            if (TryGetRawParameterValue(parameterId, out var valueObject) && valueObject is T valueT)
            {
                value = valueT;
                return true;
            }
            return false;
        }
    }
}
