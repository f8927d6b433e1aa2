/*
 * Reducer-style actions that edit the state of compound unit graph documents, held per project and
 * keyed by unit id, and hand back an ActionContext carrying the new State built with record
 * with-expressions and immutable collections. Graph edits pass a pure transform of a
 * CompoundUnitDocumentState to UpdateCompoundUnitDocumentState. That method finds the state from
 * the active or a given document id, applies the read-only and generated-document rules, sets the
 * modified flag, refreshes the property grid key and raises the project's NeedsLinking flag on
 * request. Saving, clipboard serialization, file loading and layout are queued as a Command or
 * raised as an Event, and a matching On...Succeeded or On...Failed action folds the result back
 * in. Reloads tie file change notices, a pending-reload flag and a confirmation dialog together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Object;
using static Drarelix.Viper.Model.Document;
using Project = Drarelix.Viper.Model.Project;
using static Drarelix.Viper.Model.Node;
using static Drarelix.Viper.Model.Unit;
using Action = System.Action;
using UnitId = Drarelix.Viper.Model.UnitId;

namespace Drarelix.Viper.Core.Actions;

/// <summary>
/// Extension methods on ActionContext&lt;State, Command&gt;. Each returns a context, and returning
/// the input unchanged is how an action signals that it did not apply, such as a missing project,
/// document, node or link data.
/// </summary>
public static class CompoundUnitDocumentStateActions
{
    /// <summary>
    /// Registers the document state for a compound unit in a project, keyed by unit id, so a
    /// project holds at most one state per unit. When a state already exists for the unit, every
    /// argument except relativeNodePath is ignored: only the path can change, and the linked path
    /// is recomputed from it against the current project.
    /// </summary>
    internal static ActionContext<State, Command> CreateOrUpdateCompoundUnitDocumentState(
        this ActionContext<State, Command> context,
        DocumentId documentId,
        ProjectId projectId,
        Compound unit,
        DateTime lastModified,
        FileSystemPath? unitFilePath,
        RelativeNodePath? relativeNodePath,
        bool isGenerated)
    {
        var state = context.State;
        // An unknown project leaves the context as it is, and no document state is created.
        if (!state.Projects.TryGetValue(projectId, out var project))
        {
            return context;
        }

        if (project.UnitDocumentStates.TryGetValue(unit.Id, out var oldDocumentState))
        {
            // A null relativeNodePath never clears a stored path. Passing the same path returns
            // the context unchanged, so opening the same unit again with the same path does not
            // request relinking.
            return oldDocumentState.RelativeNodePath != relativeNodePath && relativeNodePath is not null
                ? context.WithState(state with
                {
                    Projects = state.Projects.SetItem(projectId, project with
                    {
                        UnitDocumentStates = project.UnitDocumentStates.SetItem(unit.Id,
                            oldDocumentState
                                .SetRelativeNodePath(relativeNodePath)
                                .UpdateLinkedNodePath(project)),
                        NeedsLinking = true // Changing the selection path may affect linking because we track the open unit path in the next linking pass
                    })
                })
                : context;
        }

        // Resolved from the project's last link results when they exist. Before any linking has
        // run the path is null, and outputs are looked up without it.
        var linkedNodePath = project.LinkResults?.FindLinkedNodePath(unit.Id, relativeNodePath);
        // Maps each connection to the value type of its source output, so the new document can
        // show connector types right away. A connection whose source node is absent, or whose
        // output FindOutput cannot resolve, gets no entry.
        var connectorTypes = new Dictionary<ConnectionId, ParameterValueType>();
        foreach (var connection in unit.Connections)
        {
            if (!unit.Nodes.TryGetNode(connection.SourceNodeId, out var sourceNode))
            {
                continue;
            }

            var output = sourceNode.FindOutput(connection.SourceParameterId, project, linkedNodePath);
            if (output is not null)
            {
                connectorTypes[connection.Id] = output.ValueType;
            }
        }

        // The new state starts with empty selections, overrides and UI command maps, an identity
        // view transform and no property-grid node. The second argument is true exactly when
        // unitFilePath is null. The remaining booleans are positional and fixed.
        var documentState = new CompoundUnitDocumentState(
            documentId,
            unitFilePath is null,
            isGenerated,
            false,
            lastModified,
            unitFilePath,
            relativeNodePath,
            linkedNodePath,
            unit,
            ImmutableHashSet<NodeId>.Empty,
            ImmutableHashSet<ConnectionId>.Empty,
            ImmutableDictionary<NodeId, bool>.Empty,
            ImmutableDictionary<NodeId, IImmutableSet<UiCommand>>.Empty,
            ImmutableDictionary<NodeId, IImmutableDictionary<ParameterId, ParameterValueContract>>.Empty,
            connectorTypes.ToImmutableDictionary(),
            ViewTransform.Identity,
            null,
            false,
            true,
            false,
            false);

        // Add rather than SetItem is safe here because the TryGetValue branch above has already
        // returned for an existing key.
        var newState = state with
        {
            Projects = state.Projects.SetItem(projectId, project with
            {
                UnitDocumentStates = project.UnitDocumentStates.Add(unit.Id, documentState),
                NeedsLinking = true // Two compound unit documents may refer to the same unit, so a new document may cause linking problems which we need to detect
            })
        };
        return context.WithState(newState);
    }


    /// <summary>
    /// Drops the document state of one unit. An unknown project or unit returns the context
    /// unchanged, so NeedsLinking is raised only when a state was actually removed.
    /// </summary>
    internal static ActionContext<State, Command> RemoveCompoundUnitDocumentState(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        UnitId unitId)
    {
        var state = context.State;
        if (!state.Projects.TryGetValue(projectId, out var project))
        {
            return context;
        }

        if (!project.UnitDocumentStates.ContainsKey(unitId))
        {
            return context;
        }

        var newState = state with
        {
            Projects = state.Projects.SetItem(projectId, project with
            {
                UnitDocumentStates = project.UnitDocumentStates.Remove(unitId),
                NeedsLinking = true // We have removed a document state so stuff may be linked that previously wasn't
            })
        };
        return context.WithState(newState);
    }

    /// <summary>
    /// Handles a notice that a unit file changed on disk and was read again. The callback decides
    /// per document: an equal timestamp is a no-op, a modified document only gets the pending flag,
    /// and an unmodified one is rebuilt from the new unit with Reload. Activation and the dialog
    /// request run after the state update, on the updated context.
    /// </summary>
    internal static ActionContext<State, Command> OnUnitDocumentReloaded(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        DocumentId documentId,
        Compound unit,
        FileSystemPath unitFilePath,
        DateTime lastModified,
        bool open)
    {
        // Set from inside the update callback. It stays false when the document is not found,
        // because the callback then never runs.
        var askNow = false;
        var newContext = context.UpdateCompoundUnitDocumentState(documentId, (p, d) =>
        {
            // Returning the same instance lets the core updater see an equal state and skip the
            // write.
            if (d.LastModified == lastModified)
            {
                return d;
            }

            if (d.IsModified)
            {
                // Ask me if the open document is modified and we are not asking already
                askNow = context.State.ActiveDocumentId == d.DocumentId && !d.IsAskingForReload;
                // The pending flag is set in both cases. When the user is asked now, the dialog
                // answer decides whether the pending reload is applied or dropped.
                return d with { HasPendingReload = true };
            }

            // isReload: true makes the core updater keep the IsModified value that Reload
            // produced, instead of setting it from the read-only and generated flags because the
            // unit changed.
            return d.Reload(p, context.State.Hardware, unit, lastModified);
        }, true, isReload: true);

        if (open)
        {
            // The active-document test in the callback ran against the state before this call, so
            // a document that becomes active here is not asked about in this same action.
            newContext = newContext.SetActiveDocumentId(documentId);
        }

        return askNow ? newContext.AskForUnitFileReload(projectId, documentId, unitFilePath) : newContext;
    }

    /// <summary>
    /// Raises the reload dialog request for one document. When the project is in overwrite-all
    /// mode, the OK path runs at once with overwriteAllFiles true and no dialog is shown.
    /// </summary>
    internal static ActionContext<State, Command> AskForUnitFileReload(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        DocumentId documentId,
        FileSystemPath unitFilePath)
    {
        // If we have asked before we don't ask again
        if (context.State.Projects.TryGetValue(projectId, out var project) && project.OverwriteAllFiles)
        {
            return context.OnReloadModifiedUnitFileDialogOk(projectId, documentId, true);
        }

        var reloadModifiedUnitFileDialogRequestedEvent =
            new Event.ShowReloadModifiedUnitFileDialogRequested(projectId, documentId, unitFilePath);
        // IsAskingForReload is set with affectsLinking false. OnUnitDocumentReloaded reads it, so
        // a second change notice does not raise a second dialog while one is showing.
        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) => d with
            {
                IsAskingForReload = true
            }, false)
            .WithCommand(new Command.RaiseEvent(reloadModifiedUnitFileDialogRequestedEvent));
    }

    /// <summary>
    /// Applies pending reloads after the user confirms. With overwriteAllFiles false only
    /// documentId is considered. With true, each unit document in the project that has a pending
    /// reload is reloaded, and the project keeps the choice so AskForUnitFileReload skips the
    /// dialog later. The reload data comes from the project's unit table and loaded file state, not
    /// from the notice that set the pending flag.
    /// </summary>
    public static ActionContext<State, Command> OnReloadModifiedUnitFileDialogOk(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        DocumentId documentId,
        bool overwriteAllFiles)
    {
        // First make all the resets in the project to be consitent
        var reloads = new List<(DocumentId documentId, Compound unit, DateTime lastModified)>();
        var newContext = context.UpdateProject(projectId, p =>
        {
            // Candidates are gathered inside the project callback and reloaded afterwards. Each
            // reload then runs through the document update path with isReload set, one document at
            // a time.
            foreach (var d in p.UnitDocumentStates.Values)
            {
                if (!overwriteAllFiles && d.DocumentId != documentId)
                {
                    continue;
                }

                // We reload all documents that has pending updates. Some of them will open the ask dialog
                if (d != null && d.HasPendingReload &&
                    d.UnitFilePath is { } unitFilePath &&
                    p.ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) &&
                    fileState is UnitFileState.Loaded { LastModified: var lastModified } &&
                    p.ProjectUnits.TryGetValue(d.Unit.Id, out var unit) &&
                    unit is Compound compoundUnit)
                {
                    // A document qualifies only when all of these hold: a pending reload, a file
                    // path, a Loaded file state for that path and a Compound unit under its id in
                    // ProjectUnits. The Loaded state's timestamp becomes the reloaded document's
                    // LastModified.
                    reloads.Add((d.DocumentId, compoundUnit, lastModified));
                }
            }

            // Written even when no document qualified, so overwrite-all stays on until
            // OnReloadModifiedUnitFileDialogCancel turns it off.
            return p with { OverwriteAllFiles = overwriteAllFiles };
        });

        // Do the actuel reloads
        foreach (var (loadDocumentId, unit, modified) in reloads)
        {
            // Hardware is read from the context passed in, not from newContext.
            newContext = newContext.UpdateCompoundUnitDocumentState(loadDocumentId,
                (p, d) => d.Reload(p, context.State.Hardware, unit, modified), true, isReload: true);
        }

        return newContext;
    }

    /// <summary>
    /// Declining turns off overwrite-all for the project and clears both reload flags on this
    /// document only. The on-disk change is not applied, the document keeps its edits, and other
    /// documents keep their pending flags.
    /// </summary>
    public static ActionContext<State, Command> OnReloadModifiedUnitFileDialogCancel(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        DocumentId documentId)
    {
        return context.UpdateProject(projectId, p => p with
        {
            OverwriteAllFiles = false
        }).UpdateCompoundUnitDocumentState(documentId, (_, d) => d with
        {
            HasPendingReload = false,
            IsAskingForReload = false
        }, false);
    }

    /// <summary>
    /// Pan, zoom and the connection-value toggle pass affectsLinking false, so these view changes
    /// never mark the project for relinking.
    /// </summary>
    public static ActionContext<State, Command> PanGraph(this ActionContext<State, Command> context, double deltaX,
        double deltaY)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.Pan(deltaX, deltaY), false);
    }


    public static ActionContext<State, Command> ZoomGraphAroundPoint(this ActionContext<State, Command> context,
        double x,
        double y,
        double delta)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.ZoomAroundPoint(x, y, delta), false);
    }

    public static ActionContext<State, Command> SetShowConnectionValues(this ActionContext<State, Command> context,
        bool isVisible)
    {
        // Returning d itself when the flag already matches makes the update a no-op, since the
        // core updater returns early on an equal state.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
            d.ShowConnectionValues == isVisible ? d : d with { ShowConnectionValues = isVisible }, false);
    }

    /// <summary>
    /// Adds one template node at graph position x, y. Node additions change the unit, so they
    /// request relinking.
    /// </summary>
    public static ActionContext<State, Command> AddLibraryNodeToGraph(this ActionContext<State, Command> context,
        NodeTemplate template, double x, double y)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.AddLibraryNode(template, x, y), true);
    }

    /// <summary>
    /// Device templates go through the same AddLibraryNode path as library templates.
    /// </summary>
    public static ActionContext<State, Command> AddDeviceNodeToGraph(this ActionContext<State, Command> context,
        NodeTemplate template, double x, double y)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.AddLibraryNode(template, x, y), true);
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    public static ActionContext<State, Command> AddConnectionToGraph(this ActionContext<State, Command> context,
        ConnectorId sourceConnectorId, ConnectorId targetConnectorId)
    {
        // The project and the incoming context's hardware are both passed to AddConnection. A new
        // connection changes the unit and requests relinking.
        return context.UpdateActiveCompoundUnitDocumentState((p, d) =>
                d.AddConnection(p, context.State.Hardware, sourceConnectorId, targetConnectorId),
            true);
    }

    /// <summary>
    /// Only queues an async load tied to the active document's id, and the graph is not touched
    /// here. OnLoadH5FileSucceeded later adds the resulting templates at x, y, or
    /// OnLoadH5FileFailed shows the error.
    /// </summary>
    public static ActionContext<State, Command> LoadH5FileToGraph(this ActionContext<State, Command> context,
        string filePath, double x, double y)
    {
        // With no active compound unit document, no command is queued.
        if (!context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState))
        {
            return context;
        }

        return context.WithCommand(
            new Command.LoadH5FileAsUnitAsync(documentState.DocumentId, new FileSystemPath(filePath), x, y));
    }
    
    /// <summary>
    /// Adds a template collection as a vertical stack starting at x, y, wires the nodes with the
    /// collection's connections and then selects the new nodes and connections after clearing the
    /// old selection. Each template is added in its own document update, and all connections are
    /// added in one final update.
    /// </summary>
    public static ActionContext<State, Command> AddNodeCollectionToGraph(
        this ActionContext<State, Command> context, DocumentId documentId, NodeTemplate.Collection templateCollection,
        double x, double y)
    {
        // An empty collection does nothing, not even a deselect.
        if (templateCollection.Templates.IsEmpty)
        {
            return context;
        }

        var newContext = context;
        // Captured by the AddNew callback and advanced after each node, so each template lands
        // below the previous one.
        var offset = 0.0;
        // Filled in template order, so nodeIds[i] is the id created for the i-th template. The
        // collection's connections refer to nodes by these indices.
        var nodeIds = new List<NodeId>();
        foreach (var template in templateCollection.Templates)
        {
            newContext = newContext.UpdateCompoundUnitDocumentState(documentId, (p, d) => d with
            {
                Unit = d.Unit with
                {
                    Nodes = d.Unit.Nodes.AddNew(id =>
                    {
                        // The node is placed at the running offset before its own height is added,
                        // so the first template sits exactly at y.
                        var node = template.Instantiate(id, d.Unit.Id, x, y + offset, isEnabled: true);
                        var inputCount = node.FindInputs(p, context.State.Hardware, d.LinkedNodePath).Count();
                        var outputCount = node.FindOutputs(p, d.LinkedNodePath).Count();
                        var connectorCount = Math.Max(inputCount, outputCount);
                        const int cConnectorHeight = 20;
                        const int cConnectorSpacing = 1;
                        const int cConnectorTotalHeight = cConnectorHeight + cConnectorSpacing;
                        const int cNodeHeaderHeight = 100;
                        // Step = 100 + connectors × 21, where connectors is the larger of the
                        // input and output counts. A node with 3 inputs and 5 outputs advances the
                        // offset by 100 + 5 × 21 = 205, so the next template is placed at y + 205.
                        offset += cNodeHeaderHeight + (connectorCount * cConnectorTotalHeight);
                        nodeIds.Add(id);
                        return node;
                    }, out _)
                }
            }, true);
        }

        // Deferred LINQ: the indices are resolved only when the callback below enumerates it,
        // after all templates have been added. An index at or beyond the number of created nodes
        // throws at that point.
        var connectionsToAdd = templateCollection.Connections.Select(c =>
            (source: new ConnectorId(nodeIds[c.SourceNodeIndex], c.SourceParameterId),
                target: new ConnectorId(nodeIds[c.TargetNodeIndex], c.TargetParameterId)));

        newContext = newContext.UpdateCompoundUnitDocumentState(documentId, (p, d) =>
        {
            // Create the connections in this reducer/switch case to avoid too many state updates
            var addedConnectionIds = new List<ConnectionId>();
            // The selection is cleared before the connections are added, and the final Select
            // marks exactly the ids gathered here together with the new nodes.
            var documentState = d.DeselectAll();
            foreach (var (source, target) in connectionsToAdd)
            {
                // If AddConnection rejects the pair, the before-and-after difference is empty and
                // nothing is recorded for that connection.
                var existingIds = documentState.Unit.Connections.GetConnectionsBySource(source.NodeId)
                    .Select(c => c.Id).ToHashSet();
                documentState = documentState.AddConnection(p, context.State.Hardware, source, target);
                // The new connection is found again through its source node, as the one that did
                // not exist before it was added.
                addedConnectionIds.AddRange(documentState.Unit.Connections.GetConnectionsBySource(source.NodeId)
                    .Select(c => c.Id).Where(id => !existingIds.Contains(id)));
            }

            // nodeIds covers every template, including nodes that ended up without a connection.
            return documentState.Select(nodeIds, addedConnectionIds);
        }, true);
        return newContext;
    }

    /// <summary>
    /// Completion of the async load. It adds to the document that asked, by id, even if another
    /// document has since become active.
    /// </summary>
    public static ActionContext<State, Command> OnLoadH5FileSucceeded(this ActionContext<State, Command> context,
        DocumentId documentId, NodeTemplate.Collection templateCollection,
        double x, double y)
    {
        return context.AddNodeCollectionToGraph(documentId, templateCollection, x, y);
    }

    public static ActionContext<State, Command> OnLoadH5FileFailed(this ActionContext<State, Command> context,
        Exception exception)
    {
        // Only the exception message reaches the dialog, and the graph is unchanged.
        return context.ShowErrorDialog(exception.Message);
    }

    /// <summary>
    /// Selection changes are view state. Select, deselect and deselect-all pass affectsLinking
    /// false.
    /// </summary>
    public static ActionContext<State, Command> SelectGraphElements(this ActionContext<State, Command> context,
        IImmutableSet<NodeId> nodeIds, IImmutableSet<ConnectionId> connectionIds)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.Select(nodeIds, connectionIds), false);
    }

    public static ActionContext<State, Command> DeselectGraphElements(this ActionContext<State, Command> context,
        IImmutableSet<NodeId> nodeIds, IImmutableSet<ConnectionId> connectionIds)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.Deselect(nodeIds, connectionIds), false);
    }

    public static ActionContext<State, Command> DeselectAllGraphElements(this ActionContext<State, Command> context)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.DeselectAll(), false);
    }

    /// <summary>
    /// If the move changes the unit, the core updater still marks the document modified, but no
    /// relinking is requested.
    /// </summary>
    public static ActionContext<State, Command> MoveSelectedGraphNodes(this ActionContext<State, Command> context,
        double deltaX, double deltaY)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.MoveSelectedNodes(deltaX, deltaY), false);
    }

    /// <summary>
    /// Deleting nodes or connections changes the unit and requests relinking.
    /// </summary>
    public static ActionContext<State, Command> DeleteSelectedGraphElements(this ActionContext<State, Command> context)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.DeleteSelectedItems(), true);
    }

    public static ActionContext<State, Command> SetSelectedNodesIsEnabled(this ActionContext<State, Command> context,
        bool enabled)
    {
        // Enabling or disabling nodes requests relinking because it changes the unit's nodes.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetSelectedNodesIsEnabled(enabled), true);
    }

    public static ActionContext<State, Command> RemoveInvalidValueOverridesForSelectedNodes(
        this ActionContext<State, Command> context)
    {
        // Both the project and the incoming hardware are passed so the document state can check
        // each override against the current connectors.
        return context.UpdateActiveCompoundUnitDocumentState((p, d) =>
            d.RemoveInvalidValueOverridesForSelectedNodes(p, context.State.Hardware), true);
    }

    /// <summary>
    /// Writes an override only for selected nodes whose effective visibility differs from the
    /// request. The effective value is the node's override when present, otherwise the user-wide
    /// ShowDefaultConnectors setting. Example: with the setting true and isVisible false, a node
    /// without an override gets false, and a node already overridden to false is skipped.
    /// </summary>
    public static ActionContext<State, Command> OverrideSelectedNodesConnectorVisibility(
        this ActionContext<State, Command> context, bool isVisible)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
        {
            // Lazily evaluated; SetItems enumerates it against this same d.
            var nodeIds = d.SelectedNodeIds.Where(nodeId => d.ShowDefaultValueConnectorOverrides.TryGetValue(nodeId,
                out var selectedIsVisible)
                ? selectedIsVisible != isVisible
                : context.State.UserSettings.ShowDefaultConnectors != isVisible);
            return d with
            {
                ShowDefaultValueConnectorOverrides = d.ShowDefaultValueConnectorOverrides.SetItems(
                    nodeIds.Select(id => new KeyValuePair<NodeId, bool>(id, isVisible)))
            };
        }, false);
    }

    public static ActionContext<State, Command> ClearConnectorValueOverride(this ActionContext<State, Command> context,
        ConnectorId connectorId)
    {
        // Clearing an override changes the unit and so requests relinking, like every connector
        // value setter below.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.ClearConnectorValueOverride(connectorId),
            true);
    }

    /// <summary>
    /// The typed setters differ only in the value type they pass to SetConnectorValueOverride.
    /// </summary>
    public static ActionContext<State, Command> SetConnectorBoolValue(this ActionContext<State, Command> context,
        ConnectorId connectorId, bool value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    /// <summary>
    /// A rooted path under the project's folder is stored relative to the document's folder. Any
    /// other value, relative or outside the project, is stored as given. All conditions must hold:
    /// the path is rooted, the document has a unit file with a parent folder, the project file has
    /// a parent folder, and the path is a child of that folder.
    /// </summary>
    public static ActionContext<State, Command> SetConnectorFileReferenceValue(this ActionContext<State, Command> context,
        ConnectorId connectorId, string value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) =>
                {
                    if (value is not null)
                    {
                        var possibleAbsoluteFile = new FileSystemPath(value);
                        if (Path.IsPathRooted(value) &&
                            d.UnitFilePath?.ParentPath is { } documentFolderPath &&
                            p.FilePath.ParentPath is { } projectFolderPath &&
                            possibleAbsoluteFile.IsChildOf(projectFolderPath))
                        {
                            // Make the absolute path relative to the document if possible 
                            return d.SetConnectorValueOverride(p, connectorId,
                                possibleAbsoluteFile.RelativeTo(documentFolderPath).Path);
                        }
                    }

                    // A null value is stored as an empty string rather than clearing the override.
                    return d.SetConnectorValueOverride(p, connectorId, value ?? "");
                }
                , true);
    }

    /// <summary>
    /// Same path rules as SetConnectorFileReferenceValue, applied to a directory reference.
    /// </summary>
    public static ActionContext<State, Command> SetConnectorDirectoryReferenceValue(this ActionContext<State, Command> context,
        ConnectorId connectorId, string value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) =>
                {
                    if (value is not null)
                    {
                        var possibleAbsoluteFile = new FileSystemPath(value);
                        if (Path.IsPathRooted(value) &&
                            d.UnitFilePath?.ParentPath is { } documentFolderPath &&
                            p.FilePath.ParentPath is { } projectFolderPath &&
                            possibleAbsoluteFile.IsChildOf(projectFolderPath))
                        {
                            // Make the absolute path relative to the document if possible 
                            return d.SetConnectorValueOverride(p, connectorId,
                                possibleAbsoluteFile.RelativeTo(documentFolderPath).Path);
                        }
                    }

                    return d.SetConnectorValueOverride(p, connectorId, value ?? "");
                }
                , true);
    }

    public static ActionContext<State, Command> SetConnectorIntValue(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        int value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    public static ActionContext<State, Command> SetConnectorDoubleValue(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        double value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    /// <summary>
    /// The L1 and L2 regularizer setters pass a double exactly as SetConnectorDoubleValue does.
    /// </summary>
    public static ActionContext<State, Command> SetConnectorRegularizerL1Value(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        double value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    public static ActionContext<State, Command> SetConnectorRegularizerL2Value(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        double value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    public static ActionContext<State, Command> SetConnectorStringValue(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        string value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    public static ActionContext<State, Command> SetConnectorShapeValue(this ActionContext<State, Command> context,
        ConnectorId connectorId,
        Shape value)
    {
        return context.UpdateActiveCompoundUnitDocumentState((p, d) => d.SetConnectorValueOverride(p, connectorId, value)
            , true);
    }

    /// <summary>
    /// Drops every per-node visibility override, so each node falls back to the user-wide default.
    /// View only, so no relinking.
    /// </summary>
    public static ActionContext<State, Command> ResetShowConnectorOverrides(this ActionContext<State, Command> context)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d with
            {
                ShowDefaultValueConnectorOverrides = ImmutableDictionary<NodeId, bool>.Empty
            }, false);
    }

    public static ActionContext<State, Command> SetNodeIsEnabled(this ActionContext<State, Command> context, NodeId nodeId,
        bool isEnabled)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetNodeIsEnabled(nodeId, isEnabled), true);
    }

    /// <summary>
    /// Only renames of unit nodes whose unit id is one of the two listed ids request relinking.
    /// Other renames are treated as not affecting linking. With no active document, documentState
    /// is null, the test is false, and the update itself finds no document.
    /// </summary>
    public static ActionContext<State, Command> SetNodeUserName(this ActionContext<State, Command> context, NodeId nodeId,
        string? userName)
    {
        context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState);
        var isVirtualFactoryMainNode = documentState?.Unit.Nodes.TryGetNode(nodeId, out var node) is true && node is Node.Unit { UnitId.Id: "MiveLia.Modules.DataTrack" or "MiveLia.Modules.LabelTrack" };
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetNodeUserName(nodeId, userName), isVirtualFactoryMainNode);
    }

    // ReSharper disable once MemberCanBeMadeStatic.Global
    public static ActionContext<State, Command> SetKernelNodeResourceName(this ActionContext<State, Command> context,
        NodeId nodeId, string resourceName)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
            d.SetKernelNodeResourceName(nodeId, resourceName), true);
    }

    /// <summary>
    /// Assert node edits (inputs, tests, expression text, error message) all request relinking.
    /// </summary>
    public static ActionContext<State, Command> AddInputToAssertNode(this ActionContext<State, Command> context,
        NodeId nodeId)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.AddInputToAssertNode(nodeId), true);
    }

    public static ActionContext<State, Command> RemoveInputFromAssertNode(this ActionContext<State, Command> context,
        NodeId nodeId, ParameterId parameterId)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.RemoveInputFromAssertNode(nodeId, parameterId), true);
    }

    public static ActionContext<State, Command> AddTestToAssertNode(this ActionContext<State, Command> context,
        NodeId nodeId)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.AddTestToAssertNode(nodeId), true);
    }

    public static ActionContext<State, Command> RemoveTestFromAssertNode(this ActionContext<State, Command> context,
        NodeId nodeId, Int32 testId)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.RemoveTestFromAssertNode(nodeId, testId),
            true);
    }

    public static ActionContext<State, Command> SetAssertNodeExpressionText(this ActionContext<State, Command> context,
        NodeId nodeId, Int32 testId, string expressionText)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetAssertNodeExpressionText(nodeId, testId, expressionText), true);
    }

    public static ActionContext<State, Command> SetAssertNodeErrorMessage(this ActionContext<State, Command> context,
        NodeId nodeId, int testId, string errorMessage)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetAssertNodeErrorMessage(nodeId, testId, errorMessage), true);
    }

    /// <summary>
    /// Editable connector names and value types request relinking, since other nodes resolve
    /// connectors by them.
    /// </summary>
    public static ActionContext<State, Command> SetEditableConnectorName(this ActionContext<State, Command> context,
        NodeId nodeId,
        ParameterId parameterId, string name)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
            d.SetEditableConnectorName(nodeId, parameterId, name), true);
    }

    public static ActionContext<State, Command> SetEditableConnectorValueType(this ActionContext<State, Command> context,
        NodeId nodeId, ParameterId parameterId, ParameterValueType valueType)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
            d.SetEditableConnectorValueType(nodeId, parameterId, valueType), true);
    }

    public static ActionContext<State, Command> AddInputToExpressionNode(this ActionContext<State, Command> context,
        NodeId nodeId)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.AddInputToExpressionNode(nodeId), true);
    }

    public static ActionContext<State, Command> RemoveInputFromExpressionNode(this ActionContext<State, Command> context,
        NodeId nodeId,
        ParameterId parameterId)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.RemoveInputFromExpressionNode(nodeId, parameterId),
            true);
    }

    public static ActionContext<State, Command> SetExpressionNodeExpressionText(this ActionContext<State, Command> context,
        NodeId nodeId, string expressionText)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetExpressionNodeExpressionText(nodeId, expressionText), true);
    }

    /// <summary>
    /// Descriptions pass affectsLinking false, unlike parameter names and value types, which
    /// request relinking.
    /// </summary>
    public static ActionContext<State, Command> SetParameterInputNodeDescription(this ActionContext<State, Command> context,
        NodeId nodeId, string description)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetParameterInputNodeDescription(nodeId, description), false);
    }

    public static ActionContext<State, Command> SetParameterOutputNodeDescription(
        this ActionContext<State, Command> context, NodeId nodeId, string description)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetParameterOutputNodeDescription(nodeId, description), false);
    }

    public static ActionContext<State, Command> SetApiOutputNodeParameterName(this ActionContext<State, Command> context,
        NodeId nodeId, string name)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetApiOutputNodeParameterName(nodeId, name), true);
    }

    public static ActionContext<State, Command> SetApiOutputNodeDescription(this ActionContext<State, Command> context,
        NodeId nodeId, string description)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetApiOutputNodeDescription(nodeId, description), false);
    }

    /// <summary>
    /// Label text and size are layout data and never request relinking.
    /// </summary>
    public static ActionContext<State, Command> SetLabelNodeLabelText(this ActionContext<State, Command> context,
        NodeId nodeId, string labelText)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetLabelNodeLabelText(nodeId, labelText),
            false);
    }

    public static ActionContext<State, Command> SetLabelNodeWidth(this ActionContext<State, Command> context, NodeId nodeId,
        double width)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetLabelNodeWidth(nodeId, width), false);
    }

    public static ActionContext<State, Command> SetLabelNodeHeight(this ActionContext<State, Command> context, NodeId nodeId,
        double height)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetLabelNodeHeight(nodeId, height), false);
    }

    public static ActionContext<State, Command> SetInputNodeValueContract(this ActionContext<State, Command> context,
        NodeId nodeId, ParameterValueContract? contract)
    {
        // Replaces the input parameter node's contract with the given one. A null contract is
        // passed through unchanged.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
                d.UpdateInputParameterNodeContract(nodeId, _ => contract), true);
    }

    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> AddInputNodeValueContractOneOfOption(this ActionContext<State, Command> context,
        NodeId nodeId)
    {
        // Appends an option seeded with a fixed default of the contract's value type. For any
        // contract kind not listed, the callback yields null.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
                d.UpdateInputParameterNodeContract(nodeId, c =>
                    c switch
                    {
                        ParameterValueContract.Boolean b => b with { Options = AddOneOfOption(b.Options, false) },
                        ParameterValueContract.Integer b => b with { Options = AddOneOfOption(b.Options, 0) },
                        ParameterValueContract.Real b => b with { Options = AddOneOfOption(b.Options, 0.0) },
                        ParameterValueContract.Shape b => b with { Options = AddOneOfOption(b.Options, new Shape(2, 3, 4)) },
                        ParameterValueContract.String b => b with { Options = AddOneOfOption(b.Options, "My value") },
                        _ => null
                    }), true);
    }

    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> RemoveInputNodeValueContractOneOfOption(
        this ActionContext<State, Command> context, NodeId nodeId, int index)
    {
        // Removes by position. When only one option remains, RemoveOneOfOption returns null, so
        // the contract loses its option list instead of keeping an empty one.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
                d.UpdateInputParameterNodeContract(nodeId, c =>
                        c switch
                        {
                            ParameterValueContract.Boolean b => b with { Options = RemoveOneOfOption(b.Options, index) },
                            ParameterValueContract.Integer b => b with { Options = RemoveOneOfOption(b.Options, index) },
                            ParameterValueContract.Real b => b with { Options = RemoveOneOfOption(b.Options, index) },
                            ParameterValueContract.Shape b => b with { Options = RemoveOneOfOption(b.Options, index) },
                            ParameterValueContract.String b => b with { Options = RemoveOneOfOption(b.Options, index) },
                            _ => null
                        })
                    , true);
    }

    public static ActionContext<State, Command> SetInputNodeValueContractOneOfOptionName(
        this ActionContext<State, Command> context, NodeId nodeId, int index, string newName)
    {
        // Renames in place and keeps the option's value. An index outside the list throws from the
        // List indexer.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
                d.UpdateInputParameterNodeContract(nodeId, c =>
                        c switch
                        {
                            ParameterValueContract.Boolean b => b with { Options = RenameOneOfOption(b.Options, index, newName) },
                            ParameterValueContract.Integer b => b with { Options = RenameOneOfOption(b.Options, index, newName) },
                            ParameterValueContract.Real b => b with { Options = RenameOneOfOption(b.Options, index, newName) },
                            ParameterValueContract.Shape b => b with { Options = RenameOneOfOption(b.Options, index, newName) },
                            ParameterValueContract.String b => b with { Options = RenameOneOfOption(b.Options, index, newName) },
                            _ => null
                        })
                    , true);
    }

    public static ActionContext<State, Command> SetInputNodeValueContractOneOfOptionValue(
        this ActionContext<State, Command> context, NodeId nodeId, int index, object value)
    {
        // value arrives as object and is unboxed by cast, so it must hold exactly the contract's
        // type. A boxed int for a Real contract throws InvalidCastException rather than becoming a
        // double.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) =>
                d.UpdateInputParameterNodeContract(nodeId, c =>
                        c switch
                        {
                            ParameterValueContract.Boolean b => b with { Options = UpdateOneOfOption(b.Options, index, (bool)value) },
                            ParameterValueContract.Integer b => b with { Options = UpdateOneOfOption(b.Options, index, (int)value) },
                            ParameterValueContract.Real b => b with { Options = UpdateOneOfOption(b.Options, index, (double)value) },
                            ParameterValueContract.Shape b => b with
                            {
                                Options = UpdateOneOfOption(b.Options, index, (Shape)value)
                            },
                            ParameterValueContract.String b => b with { Options = UpdateOneOfOption(b.Options, index, (string)value) },
                            _ => null
                        })
                    , true);
    }

    public static ActionContext<State, Command> SetApiInputNodeDescription(this ActionContext<State, Command> context,
        NodeId nodeId, string description)
    {
        // API input node description is text only and passes affectsLinking false.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetApiInputNodeDescription(nodeId, description),
            false);
    }

    public static ActionContext<State, Command> SetApiInputNodeValueType(this ActionContext<State, Command> context,
        NodeId nodeId, ImValueType type)
    {
        // Value type, frequency, shape and parameter name of API input nodes all request
        // relinking.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetApiInputNodeValueType(nodeId, type), true);
    }

    public static ActionContext<State, Command> SetApiInputNodeFrequency(this ActionContext<State, Command> context,
        NodeId nodeId, double frequency)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetApiInputNodeFrequency(nodeId, frequency), true);
    }

    public static ActionContext<State, Command> SetApiInputNodeShape(this ActionContext<State, Command> context,
        NodeId nodeId, Shape shape)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetApiInputNodeShape(nodeId, shape), true);
    }

    public static ActionContext<State, Command> SetApiInputNodeParameterName(this ActionContext<State, Command> context,
        NodeId nodeId, string name)
    {
        return context.UpdateActiveCompoundUnitDocumentState(
            (_, d) => d.SetApiInputNodeParameterName(nodeId, name), true);
    }

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> SetActiveDocumentImageCollectionSelectedCamera(
        this ActionContext<State, Command> context, CameraId? cameraId, NodeId nodeId,
        bool updateImageCollectionDocuments = false)
    {
        // With no active document nothing happens. Otherwise the call is forwarded with the active
        // document's id.
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionSelectedCamera(documentId, nodeId, cameraId,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Sets the selected camera on an image collection node in a compound unit document. With
    /// updateImageCollectionDocuments true, the matching image collection documents are updated
    /// first. They match when they are in the same project and their node has this node id and
    /// belongs to this document's unit; Aggregate threads the context so each call sees the
    /// previous result. The node update itself does not request relinking.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionSelectedCamera(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, CameraId? cameraId,
        bool updateImageCollectionDocuments = false)
    {
        // Resolved once up front. The final update looks the document up again in the context
        // returned by the propagation.
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            // The false passed to each per-document setter is forwarded as given.
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context,
                    (prev,
                        curr) => prev.SetImageCollectionNodeSelectedCamera(curr.Id, cameraId, false)
                );
        }

        // A missing node is left to UpdateImageCollectionNode. The change is not treated as
        // affecting linking.
        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { SelectedCamera = cameraId }), false);
    }

    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> SetActiveDocumentImageCollectionCameraSettings(
        this ActionContext<State, Command> context, CameraSettings settings, NodeId nodeId,
        bool updateImageCollectionDocuments = false)
    {
        // Active-document wrapper for the camera settings setter.
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionCameraSettings(documentId, nodeId, settings,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Same propagation pattern as the camera setter, applied to SelectedCameraSettings.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionCameraSettings(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, CameraSettings settings,
        bool updateImageCollectionDocuments = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context,
                    (prev,
                        curr) => prev.SetImageCollectionNodeSelectedCameraSettings(curr.Id, settings, false)
                );
        }

        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { SelectedCameraSettings = settings }), false);
    }

    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> SetActiveDocumentImageCollectionNodeFileType(
        this ActionContext<State, Command> context, NodeId nodeId, ImageFileType fileType,
        bool updateImageCollectionDocuments = false)
    {
        // Active-document wrapper for the file type setter.
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionNodeFileType(documentId, nodeId, fileType,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Same propagation pattern, applied to the node's FileType, with matching documents updated
    /// through SetImageCollectionDocumentFileType.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionNodeFileType(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, ImageFileType fileType,
        bool updateImageCollectionDocuments = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context, (prev,
                    curr) => prev.SetImageCollectionDocumentFileType(curr.Id, fileType, false));
        }

        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { FileType = fileType }), false);
    }

    // ReSharper disable once MemberCanBePrivate.Global
    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> SetActiveDocumentImageCollectionNodeFileNameTemplate(
        this ActionContext<State, Command> context, NodeId nodeId, string fileNameTemplate,
        bool updateImageCollectionDocuments = false)
    {
        // Active-document wrapper for the file name template setter.
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate(documentId, nodeId, fileNameTemplate,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Resolves the active document and forwards to
    /// SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode.
    /// </summary>
    public static ActionContext<State, Command>
        SetActiveDocumentImageCollectionNodCameraBurstMode(this ActionContext<State, Command> context,
            NodeId nodeId,
            bool burstMode, bool updateImageCollectionDocuments = false)
    {
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(documentId, nodeId, burstMode,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Same propagation pattern, applied to FileNameTemplate.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, string fileNameTemplate,
        bool updateImageCollectionDocuments = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context,
                    (prev,
                        curr) => prev.SetImageCollectionDocumentFileNameTemplate(curr.Id, fileNameTemplate, false)
                );
        }

        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { FileNameTemplate = fileNameTemplate }), false);
    }

    /// <summary>
    /// Same propagation pattern, applied to BurstMode.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, bool burstMode,
        bool updateImageCollectionDocuments = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context,
                    (prev,
                        curr) => prev.SetImageCollectionDocumentCameraBurstMode(curr.Id, burstMode, false)
                );
        }

        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { BurstMode = burstMode }), false);
    }

    // ReSharper disable once UnusedMember.Global
    public static ActionContext<State, Command> SetActiveDocumentImageCollectionNodeParentFolder(
        this ActionContext<State, Command> context, NodeId nodeId, FileSystemPath path,
        bool updateImageCollectionDocuments = false)
    {
        // Active-document wrapper for the parent folder setter.
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.SetCompoundUnitDocumentImageCollectionNodeParentFolder(documentId, nodeId, path,
            updateImageCollectionDocuments);
    }

    /// <summary>
    /// Same propagation pattern, applied to TargetFolder. Matching documents go through
    /// SetImageCollectionDocumentTargetFolder.
    /// </summary>
    public static ActionContext<State, Command> SetCompoundUnitDocumentImageCollectionNodeParentFolder(
        this ActionContext<State, Command> context, DocumentId documentId, NodeId nodeId, FileSystemPath path,
        bool updateImageCollectionDocuments = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        if (updateImageCollectionDocuments)
        {
            context = context.State.Documents.Entities.Values
                .Where(d => d is ViperImageCollection imageCollection && imageCollection.ProjectId == project.Id &&
                            imageCollection.Node.Info.OwnerUnitId == documentState.Unit.Id &&
                            imageCollection.Node.Id == nodeId)
                .Aggregate(context,
                    (prev,
                        curr) => prev.SetImageCollectionDocumentTargetFolder(curr.Id, path, false)
                );
        }

        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) =>
            d.UpdateImageCollectionNode(nodeId, n => n with { TargetFolder = path }), false);
    }

    /// <summary>
    /// Opens what lies behind a node, by node kind. A unit node runs its open command, or opens the
    /// compound graph, generated graph or function file behind it. A .NET node opens the graph
    /// generated for it, and an image collection node opens an image collection document. Unknown
    /// nodes or missing link data leave the context unchanged.
    /// </summary>
    public static ActionContext<State, Command> OpenGraphNode(this ActionContext<State, Command> context, NodeId nodeId)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        if (!documentState.Unit.Nodes.TryGetNode(nodeId, out var node))
        {
            return context;
        }

        if (node is Node.Unit unitNode)
        {
            var isExpressionUnitInFunction = false;
            var unit = project.FindUnit(unitNode.UnitId);
            // A unit with an open command runs it only when both link results and a linked path
            // exist. Otherwise control falls through to the default handling below.
            if (unit?.Info.UiEvents?.OpenNodeCommand is { } openNodeCommand)
            {
                if (project.LinkResults is { } linkResults && documentState.LinkedNodePath is { } linkedNodePath)
                {
                    // Execute custom code when clicking the node
                    return context.ExecuteUiCommand(linkResults, linkedNodePath, unitNode, openNodeCommand);
                }
            }

            // For a unit with a virtual factory, the graph opened is the one the linker generated
            // for this node in the current link context. It replaces the project unit, and the
            // document is opened flagged for a generated unit.
            if (unit?.Info is { VirtualFactory: not null })
            {
                if (project.LinkResults is not { } linkResults ||
                    documentState.LinkedNodePath is not { } linkedNodePath ||
                    !linkResults.Contexts.TryGetValue(linkedNodePath, out var linkContext) ||
                    !linkContext.GeneratedUnits.TryGetValue(node.Id, out var generatedUnit))
                {
                    return context;
                }

                unit = generatedUnit;
                isExpressionUnitInFunction = true;
            }

            if (unit is Compound unitCompound)
            {
                var documentUnitPath = project.FindUnitPath(unitNode.UnitId);
                // Preference order: the linked path extended by this node, then the relative path
                // extended by it, then a new path from the document's unit id and the node id.
                var documentPath =
                    documentState.LinkedNodePath?.AddNodeId(nodeId).ToRelative()
                    ?? documentState.RelativeNodePath?.AddNodeId(nodeId)
                    ?? new RelativeNodePath(documentState.Unit.Id, nodeId.Id);
                // Takes the timestamp of the loaded file behind the unit. Units without a path or
                // without a Loaded file state get DateTime.MinValue.
                var lastModified = documentUnitPath is not null &&
                                   project.ProjectUnitFileStates.TryGetValue(documentUnitPath.Value,
                                       out var projectUnitFileState) &&
                                   projectUnitFileState is UnitFileState.Loaded loaded
                    ? loaded.LastModified
                    : DateTime.MinValue;
                return context.OpenCompoundUnitDocument(project.Id, unitCompound, lastModified, documentUnitPath,
                    documentPath, isExpressionUnitInFunction);
            }

            if (unit is Function)
            {
                // Open the default external editor for functions
                if (project.FindUnitPath(unitNode.UnitId) is { } documentUnitPath)
                {
                    // Opens the unit's file with an explicit .xml extension. A function without a
                    // file path falls through, and nothing is opened.
                    return context.OpenDocumentFile(documentUnitPath, ".xml");
                }
            }
        }
        else if (node is DotNet dotNetNode)
        {
            // A .NET node's graph exists only in the link context, keyed by the node id, so each
            // lookup step must succeed.
            if (project.LinkResults is not { } linkResults ||
                documentState.LinkedNodePath is not { } linkedNodePath ||
                !linkResults.Contexts.TryGetValue(linkedNodePath, out var linkContext))
            {
                return context;
            }

            if (!linkContext.GeneratedUnits.TryGetValue(dotNetNode.Id, out var generatedUnit))
            {
                return context;
            }

            if (generatedUnit is Compound generatedUnitCompound)
            {
                // Opened without a file path, with DateTime.MinValue as timestamp and with the
                // generated flag set.
                return context.OpenCompoundUnitDocument(project.Id, generatedUnitCompound, DateTime.MinValue, null,
                    linkedNodePath.AddNodeId(dotNetNode.Id).ToRelative(), true);
            }
        }

        else if (node is ImageCollection imageCollection)
        {
            // Labels come from the link context of the current path and default to an empty list
            // when link data is missing.
            IImmutableList<string> labels = ImmutableList<string>.Empty;
            if (project.LinkResults is { } linkResults &&
                documentState.LinkedNodePath is { } linkedNodePath &&
                linkResults.Contexts.TryGetValue(linkedNodePath, out var linkContext))
            {
                labels = linkContext.Labels;
            }

            return context.OpenViperImageCollectionDocument(project.Id, imageCollection, labels);
        }

        return context;
    }

    /// <summary>
    /// Runs a context-menu command on a unit node. The command must be among the unit's context
    /// menu items. When the unit declares no UI events, the check yields null rather than true, so
    /// the command is not rejected there. Link results and a linked path are required to run it.
    /// </summary>
    public static ActionContext<State, Command> ExecuteNodeContextMenuCommand(this ActionContext<State, Command> context,
        NodeId nodeId, UiCommand command)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        if (!documentState.Unit.Nodes.TryGetNode(nodeId, out var node) || node is not Node.Unit unitNode)
        {
            return context;
        }

        var unit = project.FindUnit(unitNode.UnitId);
        if (unit is null)
        {
            return context;
        }

        if (unit.Info.UiEvents?.NodeContextMenuItems.All(m => m.Command != command) is true)
        {
            return context;
        }

        // Execute custom code for the menu
        if (project.LinkResults is not { } linkResults || documentState.LinkedNodePath is not { } linkedNodePath)
        {
            return context;
        }

        return context.ExecuteUiCommand(linkResults, linkedNodePath, unitNode, command);
    }

    public static ActionContext<State, Command> FocusNode(this ActionContext<State, Command> context, NodeId nodeId)
    {
        // Select the node, deselect all connections and open the property grid for the node
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d with
            {
                SelectedNodeIds = ImmutableHashSet.Create(nodeId),
                SelectedConnectionIds = ImmutableHashSet<ConnectionId>.Empty,
                PropertyGridNodeId = nodeId
            }
            , false);
    }

    public static ActionContext<State, Command> UnwrapNode(this ActionContext<State, Command> context, NodeId nodeId)
    {
        // UnwrapNode sets this through the out parameter. The layout request is raised only after
        // the unwrapped nodes are in the state, so the layout sees the new nodes as the selection.
        var layoutSelection = false;
        // The unwrap is a unit edit and requests relinking. The lambda runs synchronously inside
        // the update, so layoutSelection is set before it is read below.
        context = context.UpdateActiveCompoundUnitDocumentState((p, d) =>
            d.UnwrapNode(p, context.State.Hardware, nodeId, out layoutSelection), true);
        return layoutSelection ? context.LayoutSelection() : context; // Shh! Update everything first
    }

    public static ActionContext<State, Command> UpdateConstantNodeValue(this ActionContext<State, Command> context,
        NodeId nodeId,
        object value)
    {
        // Constant node value and type edits both request relinking.
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetConstantNodeValue(nodeId, value), true);
    }

    public static ActionContext<State, Command> UpdateConstantNodeType(this ActionContext<State, Command> context,
        NodeId nodeId,
        ParameterValueType newType)
    {
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d.SetConstantNodeType(nodeId, newType), true);
    }

    /// <summary>
    /// Compiles the unit the document holds, including unsaved edits.
    /// </summary>
    public static ActionContext<State, Command> ExecuteGraph(this ActionContext<State, Command> context)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        return context.StartNewCompileLocalServerTask(project, documentState.Unit);
    }

    public static ActionContext<State, Command> ExecuteGraphRemote(this ActionContext<State, Command> context)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        // The remote execution dialog and the code generation dialog below also receive the
        // document's current unit.
        return context.OpenExecuteRemoteDialog(project, documentState.Unit);
    }

    public static ActionContext<State, Command> GenerateSourceCode(this ActionContext<State, Command> context)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        return context.OpenCodeGenerationDialog(project, documentState.Unit);
    }

    public static ActionContext<State, Command> InspectGraphCode(this ActionContext<State, Command> context)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        // Code inspection needs a file on disk, so documents without a unit file path are ignored.
        if (documentState.UnitFilePath is not { } unitFilePath)
        {
            return context;
        }

        return context.OpenInspectGraphCodeTab(project, documentState.Unit, unitFilePath);
    }


    public static ActionContext<State, Command> PreProcessData(this ActionContext<State, Command> context)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        // Pre-processing starts from the active document's current unit, like execution.
        return context.StartPreProcessingData(project, documentState.Unit);
    }


    /// <summary>
    /// Starts an async save. If the project still holds a state for the document, that state is
    /// saved. Otherwise the DeletedState stored on the document entry is saved. Flags change before
    /// the write: IsModified and HasPendingReload are cleared and IsSaving is set, and
    /// OnSaveUnitDocumentSucceeded or OnSaveUnitDocumentFailed settle them afterwards.
    /// </summary>
    public static ActionContext<State, Command> SaveCompoundUnit(this ActionContext<State, Command> context,
        DocumentId documentId)
    {
        if (context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            // Save the unit that is open in the document
            if (!documentState.CanSaveDocument || documentState.UnitFilePath is null)
            {
                return context;
            }

            // Clearing HasPendingReload here means a reload noticed while the document was dirty
            // is no longer picked up by the OK path.
            var filePath = documentState.UnitFilePath.Value;

            var state = context.State;
            var newState = state with
            {
                Projects = state.Projects.SetItem(project.Id, project with
                {
                    UnitDocumentStates = project.UnitDocumentStates.SetItem(documentState.Unit.Id, documentState with
                    {
                        IsModified = false,
                        HasPendingReload = false,
                        IsSaving = true
                    })
                })
            };
            return context.WithState(newState)
                .WithCommand(new Command.SaveUnitDocumentAsync(documentId, documentState.Unit, filePath));
        }
        else
        {
            // Save the original unit from the document
            var state = context.State;
            // The fallback applies only to a Document.CompoundUnit entry whose DeletedState has a
            // file path; otherwise nothing is saved.
            if (!context.State.Documents.TryGet(documentId, out var document) || document is not Document.CompoundUnit compoundUnitDocument)
            {
                return context;
            }

            if (compoundUnitDocument.DeletedState?.UnitFilePath is not {} filePath)
            {
                return context;
            }

            var newState = state with
            {
                Documents = state.Documents.Set(documentId, compoundUnitDocument with
                {
                    DeletedState = compoundUnitDocument.DeletedState with
                    {
                        IsModified = false,
                        HasPendingReload = false,
                        IsSaving = true
                    }
                })
            };
            return context.WithState(newState)
                .WithCommand(new Command.SaveUnitDocumentAsync(documentId, compoundUnitDocument.DeletedState.Unit, filePath));
        }
    }

    /// <summary>
    /// Completion of the save: copies the document's unit into ProjectUnits and clears IsSaving.
    /// IsModified is left alone, so edits made while the write ran keep the document marked
    /// modified. A result for a document that is not saving is ignored.
    /// </summary>
    public static ActionContext<State, Command> OnSaveUnitDocumentSucceeded(this ActionContext<State, Command> context,
        DocumentId documentId)
    {
        if (context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            // Mark as not saving
            if (!documentState.IsSaving || documentState.UnitFilePath is null)
            {
                return context;
            }

            var state = context.State;
            var newState = state with
            {
                Projects = state.Projects.SetItem(project.Id, project with
                {
                    // We update the unit with the one from the document, just in case it has moved nodes, etc
                    ProjectUnits = project.ProjectUnits.SetItem(documentState.Unit.Id, documentState.Unit),
                    UnitDocumentStates = project.UnitDocumentStates.SetItem(documentState.Unit.Id,
                        documentState with
                        {
                            IsSaving = false
                        })
                })
            };
            return context.WithState(newState);
        }
        else
        {
            // Mark as not saving
            var state = context.State;
            if (!context.State.Documents.TryGet(documentId, out var document) || document is not Document.CompoundUnit compoundUnitDocument)
            {
                return context;
            }

            // The pattern needs both IsSaving and a file path, matching the conditions the save
            // started with.
            if (compoundUnitDocument.DeletedState is not { IsSaving: true, UnitFilePath: not null })
            {
                return context;
            }

            var newState = state with
            {
                Documents = state.Documents.Set(documentId, compoundUnitDocument with
                {
                    DeletedState = compoundUnitDocument.DeletedState with
                    {
                        IsSaving = false
                    }
                })
            };
            return context.WithState(newState);
        }
    }

    public static ActionContext<State, Command> OnSaveUnitDocumentFailed(this ActionContext<State, Command> context,
        DocumentId documentId,
        Exception exception)
    {
        // The live-state branch and the DeletedState branch follow the same steps. The dialog text
        // is built from the file path and the exception message.
        if (context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            // Mark as not saving and as modified. We don't know what happened on the other side and we want to retry later.
            if (!documentState.IsSaving || documentState.UnitFilePath is not {} filePath)
            {
                return context;
            }

            var state = context.State;
            var newState = state with
            {
                Projects = state.Projects.SetItem(project.Id, project with
                {
                    UnitDocumentStates = project.UnitDocumentStates.SetItem(documentState.Unit.Id,
                        documentState with
                        {
                            IsSaving = false,
                            IsModified = true
                        })
                })
            };
            return context.WithState(newState)
                .ShowErrorDialog("Failed to save " + filePath.Path + ". Error: " + exception.Message);
        }
        else
        {
            // Mark as not saving
            var state = context.State;
            if (!context.State.Documents.TryGet(documentId, out var document) || document is not Document.CompoundUnit compoundUnitDocument)
            {
                return context;
            }

            // A result for a DeletedState that is not saving, or that has no path, is ignored
            // without a dialog.
            if (compoundUnitDocument.DeletedState is not { IsSaving: true, UnitFilePath: {} filePath })
            {
                return context;
            }

            var newState = state with
            {
                Documents = state.Documents.Set(documentId, compoundUnitDocument with
                {
                    DeletedState = compoundUnitDocument.DeletedState with
                    {
                        IsSaving = false,
                        IsModified = true
                    }
                })
            };
            return context.WithState(newState)
                .ShowErrorDialog("Failed to save " + filePath.Path + ". Error: " + exception.Message);
        }
    }


    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> CopySelectedGraphItems(this ActionContext<State, Command> context)
    {
        // Copying never changes the graph. The selection is captured as clipboard data and sent to
        // async serialization, and the XML reaches the UI only through the event raised by
        // OnSerializeCopiedGraphDataSucceeded.
        if (!context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState))
        {
            return context;
        }

        // Ignore empty copies
        var copyData = documentState.GetGraphClipboardData();
        // Only nodes are checked, so a selection of connections alone produces no copy.
        if (!copyData.Nodes.Any())
        {
            return context;
        }

        return context.WithCommand(new Command.SerializeCopiedGraphDataAsync(documentState.DocumentId, copyData));
    }

    public static ActionContext<State, Command> OnSerializeCopiedGraphDataSucceeded(
        this ActionContext<State, Command> context,
        DocumentId documentId, string xml)
    {
        return context.WithCommand(new Command.RaiseEvent(new Event.GraphClipboardDataAvailable(documentId, xml)));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> OnSerializeCopiedGraphDataFailed(this ActionContext<State, Command> context,
        DocumentId documentId, Exception exception)
    {
        return context;
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> CutSelectedGraphItems(this ActionContext<State, Command> context)
    {
        // Cut works like copy, but the success handler receives cutData and removes those items
        // with ClearCutData. The failure handler leaves the graph as it is.
        if (!context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState))
        {
            return context;
        }

        // Ignore empty cuts
        var cutData = documentState.GetGraphClipboardData();
        if (!cutData.Nodes.Any())
        {
            return context;
        }

        return context.WithCommand(new Command.SerializeCutGraphDataAsync(documentState.DocumentId, cutData));
    }

    /// <summary>
    /// ClearCutData runs against the document by id and requests relinking. The clipboard event
    /// with the serialized XML is raised afterwards.
    /// </summary>
    public static ActionContext<State, Command> OnSerializeCutGraphDataSucceeded(
        this ActionContext<State, Command> context,
        DocumentId documentId, string xml, GraphClipboardData cutData)
    {
        // Do this after saving to avoid stale data
        return context
            .UpdateCompoundUnitDocumentState(documentId, (_, d) => d.ClearCutData(cutData),
                true)
            .WithCommand(new Command.RaiseEvent(new Event.GraphClipboardDataAvailable(documentId, xml)));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> OnSerializeCutGraphDataFailed(this ActionContext<State, Command> context,
        DocumentId documentId, Exception exception)
    {
        return context;
    }

    /// <summary>
    /// Deserialization is async and carries the paste position and the target unit id.
    /// OnDeserializePastedGraphDataSucceeded then pastes into the document with that id, which
    /// requests relinking.
    /// </summary>
    public static ActionContext<State, Command> PasteGraphItems(this ActionContext<State, Command> context,
        string xml, Point position)
    {
        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out var documentState))
        {
            return context;
        }

        return context.WithCommand(new Command.DeserializePastedGraphDataAsync(documentState.DocumentId, xml, position,
            documentState.Unit.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> OnDeserializePastedGraphDataSucceeded(
        this ActionContext<State, Command> context,
        DocumentId documentId, GraphClipboardData graphClipboardData, Point position)
    {
        return context.UpdateCompoundUnitDocumentState(documentId,
            (p, d) => d.Paste(p, context.State.Hardware, graphClipboardData, position), true);
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static ActionContext<State, Command> OnDeserializePastedGraphDataFailed(
        this ActionContext<State, Command> context,
        DocumentId documentId, Exception exception)
    {
        return context;
    }

    /// <summary>
    /// Opens the graph that contains the node named by the last step of linkedNodePath, then
    /// selects that node. The parent path's link context names the containing unit. A Compound unit
    /// in the project is opened with its file timestamp; otherwise the graph generated for the
    /// parent node in the grandparent's link context is opened as a generated document. The
    /// selection and path updates apply to whichever document is active after the open call.
    /// </summary>
    public static ActionContext<State, Command> NavigateToNodePath(this ActionContext<State, Command> context,
        LinkedNodePath linkedNodePath)
    {
        // The node path is the graph being edited, not the path of the unit behind a node. So we explicitly
        // don't reset the ActiveDocumentId

        if (!context.TryGetActiveCompoundUnitDocumentState(out var project, out _) ||
            linkedNodePath.Parent is not { } parentPath || linkedNodePath.NodeId is not { } nodeId ||
            project.LinkResults?.Contexts.TryGetValue(parentPath, out var linkContext) is not true)
        {
            return context;
        }

        var unitId = linkContext.UnitId;
        var unitPath = project.FindUnitPath(unitId);

        // Same timestamp rule as OpenGraphNode: the loaded file's LastModified, or
        // DateTime.MinValue.
        if (project.FindUnit(unitId) is Compound unitCompound)
        {
            var lastModified = unitPath is not null &&
                               project.ProjectUnitFileStates.TryGetValue(unitPath.Value,
                                   out var projectUnitFileState) &&
                               projectUnitFileState is UnitFileState.Loaded loaded
                ? loaded.LastModified
                : DateTime.MinValue;
            // The selection is replaced with just the target node, then SetSelectedPath stores
            // parentPath as both the linked and the relative path.
            return context.OpenCompoundUnitDocument(project.Id, unitCompound, lastModified, unitPath, null, false)
                .UpdateActiveCompoundUnitDocumentState((_, d) => d with
                {
                    SelectedNodeIds = ImmutableHashSet.Create(nodeId)
                }, false)
                .SetSelectedPath(parentPath);
        }

        // Every step down from the grandparent must resolve to a generated Compound. Any gap
        // returns the context unchanged.
        if (parentPath.Parent is not { } grandParentPath || parentPath.NodeId is not { } parentNodeId ||
            project.LinkResults is not {} linkResults ||
            !linkResults.Contexts.TryGetValue(grandParentPath, out var grandLinkContext) ||
            !grandLinkContext.GeneratedUnits.TryGetValue(parentNodeId, out var generatedUnit) ||
            generatedUnit is not Compound generatedUnitCompound)
        {
            return context;
        }

        return context.OpenCompoundUnitDocument(project.Id, generatedUnitCompound, DateTime.MinValue, null,
                parentPath.ToRelative(), true)
            .UpdateActiveCompoundUnitDocumentState((_, d) => d with
            {
                SelectedNodeIds = ImmutableHashSet.Create(nodeId)
            }, false)
            .SetSelectedPath(parentPath);
    }

    public static ActionContext<State, Command> SetSelectedPath(this ActionContext<State, Command> context, LinkedNodePath linkedNodePath)
    {
        // Derives the relative path from the linked one so both stay consistent. No relinking is
        // requested.
        var relativeNodePath = linkedNodePath.ToRelative();
        return context.UpdateActiveCompoundUnitDocumentState((_, d) => d with { LinkedNodePath = linkedNodePath, RelativeNodePath = relativeNodePath }, false);
    }

    /// <summary>
    /// Internal setters addressed by project and unit id rather than by document id. A project
    /// without a state for the unit leaves the context unchanged.
    /// </summary>
    internal static ActionContext<State, Command> SetExecutableNodeUiCommands(this ActionContext<State, Command> context,
        ProjectId projectId, UnitId unitId, IImmutableDictionary<NodeId, IImmutableSet<UiCommand>> executableNodeUiCommands)
    {
        return context.UpdateCompoundUnitDocumentState(projectId, unitId, (_, d) =>
            d.SetExecutableNodeUiCommands(executableNodeUiCommands), false);
    }

    internal static ActionContext<State, Command> SetDocumentUnit(this ActionContext<State, Command> context,
        ProjectId projectId, Compound unit)
    {
        // Replaces the document's unit with SetUnit. If the unit changes, the core updater applies
        // the read-only and generated rules and sets IsModified.
        return context.UpdateCompoundUnitDocumentState(projectId, unit.Id, (p, d) => d.SetUnit(p, context.State.Hardware, unit),
            true);
    }

    internal static ActionContext<State, Command> OverrideNodeInputParameterContract(
        this ActionContext<State, Command> context,
        ProjectId projectId, UnitId unitId, NodeId nodeId, ParameterId parameterId,
        ParameterValueContract contract)
    {
        // Parameter contract overrides and option values change the unit and request relinking.
        return context.UpdateCompoundUnitDocumentState(projectId, unitId,
            (p, d) => d.OverrideNodeInputParameterContract(p, context.State.Hardware, nodeId, parameterId, contract),
            true);
    }
    
    internal static ActionContext<State, Command> SetNodeOptionValue(
        this ActionContext<State, Command> context,
        ProjectId projectId, UnitId unitId, NodeId nodeId, ParameterId parameterId, object? value)
    {
        return context.UpdateCompoundUnitDocumentState(projectId, unitId,
            (p, d) => d.SetNodeOptionParameterValue(p, nodeId, parameterId, value),
            true);
    }

    /// <summary>
    /// The request carries a null node set, whereas LayoutSelection sends the current selection.
    /// </summary>
    public static ActionContext<State, Command> LayoutGraph(this ActionContext<State, Command> context)
    {
        // We use the state at this point but the layout engine is async so it may have changed by the time the result is ready
        if (!context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState))
        {
            return context;
        }

        return context.WithCommand(new Command.RaiseEvent(new Event.GraphLayoutRequested(documentState.DocumentId, null)));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    private static ActionContext<State, Command> LayoutSelection(this ActionContext<State, Command> context)
    {
        // We use the state at this point but the layout engine is async so it may have changed by the time the result is ready
        if (!context.TryGetActiveCompoundUnitDocumentState(out _, out var documentState))
        {
            return context;
        }

        // Sends the selected node ids as read now, after any update that ran earlier in the same
        // action.
        return context.WithCommand(new Command.RaiseEvent(new Event.GraphLayoutRequested(documentState.DocumentId,
            documentState.SelectedNodeIds)));
    }

    /// <summary>
    /// allowInGenerated is true, so layout positions are applied even in generated documents, where
    /// edits from callers using the default false are reverted.
    /// </summary>
    public static ActionContext<State, Command> OnGraphLayoutCompleted(this ActionContext<State, Command> context,
        DocumentId documentId, IImmutableDictionary<NodeId, Point> newPositions)
    {
        // NB! We completely ignore operations on other nodes and connectors
        return context.UpdateCompoundUnitDocumentState(documentId, (_, d) => d.SetNodePositions(newPositions), false,
            true);
    }

    /// <summary>
    /// Resolves a document id in two steps. The document entry must be a Document.CompoundUnit,
    /// whose ProjectId and UnitId then key the project and its UnitDocumentStates. Both outs are
    /// null whenever false is returned.
    /// </summary>
    private static bool TryGetCompoundUnitDocumentState(this ActionContext<State, Command> context, DocumentId documentId,
        [MaybeNullWhen(false)] out Project project, [MaybeNullWhen(false)] out CompoundUnitDocumentState documentState)
    {
        var state = context.State;
        project = null;
        documentState = null;

        if (!state.Documents.TryGet(documentId, out var document) || document is not Document.CompoundUnit doc)
        {
            return false;
        }

        return context.TryGetCompoundUnitDocumentState(doc.ProjectId, doc.UnitId, out project, out documentState);
    }

    /// <summary>
    /// Direct lookup by project and unit id. A missing project or a missing unit entry both return
    /// false with null outs.
    /// </summary>
    private static bool TryGetCompoundUnitDocumentState(this ActionContext<State, Command> context, ProjectId projectId,
        UnitId unitId,
        [MaybeNullWhen(false)] out Project project, [MaybeNullWhen(false)] out CompoundUnitDocumentState documentState)
    {
        var state = context.State;
        project = null;
        documentState = null;

        if (!state.Projects.TryGetValue(projectId, out var p))
        {
            return false;
        }

        if (!p.UnitDocumentStates.TryGetValue(unitId, out var d))
        {
            return false;
        }

        project = p;
        documentState = d;

        return true;
    }

    /// <summary>
    /// No active document, or an active document that is not a compound unit document, returns
    /// false.
    /// </summary>
    private static bool TryGetActiveCompoundUnitDocumentState(this ActionContext<State, Command> context,
        [MaybeNullWhen(false)] out Project project, [MaybeNullWhen(false)] out CompoundUnitDocumentState documentState)
    {
        var state = context.State;
        project = null;
        documentState = null;

        if (state.ActiveDocumentId is not { } documentId)
        {
            return false;
        }

        return context.TryGetCompoundUnitDocumentState(documentId, out project, out documentState);
    }

    /// <summary>
    /// Entry point for actions on the active document. With no active document, the update function
    /// is never called.
    /// </summary>
    private static ActionContext<State, Command> UpdateActiveCompoundUnitDocumentState(this ActionContext<State, Command> context,
        Func<Project, CompoundUnitDocumentState, CompoundUnitDocumentState> update, bool affectsLinking, bool allowInGenerated = false)
    {
        if (context.State.ActiveDocumentId is not { } documentId)
        {
            return context;
        }

        return context.UpdateCompoundUnitDocumentState(documentId, update, affectsLinking, allowInGenerated);
    }

    /// <summary>
    /// Document-id overload: resolves the project and state, then hands off to the core updater
    /// with every flag forwarded.
    /// </summary>
    private static ActionContext<State, Command> UpdateCompoundUnitDocumentState(
        this ActionContext<State, Command> context,
        DocumentId documentId, Func<Project, CompoundUnitDocumentState, CompoundUnitDocumentState> update,
        bool affectsLinking, bool allowInGenerated = false, bool isReload = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(documentId, out var project, out var documentState))
        {
            return context;
        }

        return context.UpdateCompoundUnitDocumentState(project, documentState, update, affectsLinking, allowInGenerated, isReload);
    }

    /// <summary>
    /// Project-and-unit overload. isReload is not forwarded and stays false.
    /// </summary>
    private static ActionContext<State, Command> UpdateCompoundUnitDocumentState(
        this ActionContext<State, Command> context, ProjectId projectId, UnitId unitId,
        Func<Project, CompoundUnitDocumentState, CompoundUnitDocumentState> update, bool affectsLinking,
        bool allowInGenerated = false)
    {
        if (!context.TryGetCompoundUnitDocumentState(projectId, unitId, out var project, out var documentState))
        {
            return context;
        }
        
        return context.UpdateCompoundUnitDocumentState(project, documentState, update, affectsLinking, allowInGenerated);
    }

    /// <summary>
    /// Applies update to one document state and writes the result into State. Unit changes are
    /// filtered first. In a generated document they are kept only when allowInGenerated is set;
    /// otherwise only when the document is not read-only. A rejected change restores the old unit
    /// while other field changes survive. A result equal to the old state, or one whose DocumentId
    /// differs, is dropped.
    /// </summary>
    private static ActionContext<State, Command> UpdateCompoundUnitDocumentState(
        this ActionContext<State, Command> context, Project project, CompoundUnitDocumentState documentState,
        Func<Project, CompoundUnitDocumentState, CompoundUnitDocumentState> update, bool affectsLinking,
        bool allowInGenerated = false, bool isReload = false)
    {
        var state = context.State;
        var newDocumentState = update(project, documentState);
        if (newDocumentState.Unit != documentState.Unit)
        {
            // Unit was was updated. Update the document, the unit dictionary and other stuff in the state as needed

            var isEditing = newDocumentState.IsGenerated ? allowInGenerated : !newDocumentState.IsReadOnly;
            // Outside reloads, IsModified becomes true for a unit change in an editable,
            // non-generated document, and false in a read-only or generated one even when the
            // change was rejected. During a reload, the value from update is kept.
            newDocumentState = newDocumentState with
            {
                Unit = isEditing ? newDocumentState.Unit : documentState.Unit,
                // Ignore the is modified flag when a document is being reloaded
                IsModified = isReload ? newDocumentState.IsModified : !newDocumentState.IsReadOnly && !newDocumentState.IsGenerated
            };

            // NB: We don't update the selected nodes if they no longer exists
        }

        // Equality is record equality. An update that changes DocumentId is discarded entirely, so
        // the Documents entry and the state stay linked by the same id.
        if (newDocumentState == documentState || newDocumentState.DocumentId != documentState.DocumentId)
        {
            return context;
        }

        // Update the property grid if the selected node has changed
        var propertyGridKey = state.LastSelectedPropertyGridKey;
        // The grid key is recomputed only when PropertyGridNodeId changes. A null id, or one that
        // no longer exists in the unit, clears the key.
        if (newDocumentState.PropertyGridNodeId != documentState.PropertyGridNodeId)
        {
            propertyGridKey = newDocumentState.PropertyGridNodeId is { } activeNodeId &&
                              newDocumentState.Unit.Nodes.TryGetNode(activeNodeId, out var activeNode)
                ? new PropertyGridKey.Node(documentState.DocumentId, activeNodeId, activeNode.Type)
                : null;
        }

        State newState;
        // A changed unit id re-keys the state: the old key is removed, the new one is set, and the
        // Document.CompoundUnit entry gets the new UnitId so lookups by document id still find it.
        // NeedsLinking is ORed with affectsLinking in both branches, so an earlier request is
        // never cleared here.
        if (newDocumentState.Unit.Id != documentState.Unit.Id)
        {
            // Convert to new unit options dictionary
            newState = state with
            {
                Documents = state.Documents.Update(documentState.DocumentId, d =>
                    d is Document.CompoundUnit cuDoc ? cuDoc with { UnitId = newDocumentState.Unit.Id } : d),
                Projects = state.Projects.SetItem(project.Id, project with
                {
                    UnitDocumentStates = project.UnitDocumentStates.Remove(documentState.Unit.Id)
                                         .SetItem(newDocumentState.Unit.Id, newDocumentState),
                    NeedsLinking = project.NeedsLinking |
                                   affectsLinking
                }),
                LastSelectedPropertyGridKey = propertyGridKey
            };
            return context.WithState(newState);
        }

        // Update the unit under edit but leave ids intact
        newState = state with
        {
            Projects = state.Projects.SetItem(project.Id, project with
            {
                UnitDocumentStates = project.UnitDocumentStates.SetItem(documentState.Unit.Id, newDocumentState),
                NeedsLinking = project.NeedsLinking | affectsLinking
            }),
            LastSelectedPropertyGridKey = propertyGridKey
        };
        return context.WithState(newState);
    }

    /// <summary>
    /// Names the new option after the resulting count. With two existing options it becomes "My
    /// Option 3"; with null options, a single-item list named "My Option 1" is created.
    /// </summary>
    internal static ValueOptions<T> AddOneOfOption<T>(ValueOptions<T>? options, T value)
    {
        var item = new ValueOption<T>("My Option " + ((options?.Options.Count ?? 0) + 1), value);
        return new ValueOptions<T>(options?.Options.Add(item) ?? ImmutableArray.Create(item));
    }

    /// <summary>
    /// Returns null for null input, and also when exactly one option remains, instead of leaving an
    /// empty list. Otherwise RemoveAt applies, and an index out of range throws.
    /// </summary>
    internal static ValueOptions<T>? RemoveOneOfOption<T>(ValueOptions<T>? options, int index)
    {
        if (options == null || options.Options.Count == 1)
        {
            return null;
        }

        return new ValueOptions<T>(options.Options.RemoveAt(index));
    }

    /// <summary>
    /// Rebuilds the list with the entry at index renamed and its value kept. Null options stay
    /// null, and an out-of-range index throws ArgumentOutOfRangeException from the List indexer.
    /// </summary>
    internal static ValueOptions<T>? RenameOneOfOption<T>(ValueOptions<T>? items, int index, string newName)
    {
        if (items == null)
        {
            return null;
        }

        var list = items.Options.ToList();
        list[index] = new ValueOption<T>(newName, list[index].Value);
        return new ValueOptions<T>(list.ToImmutableList());
    }

    /// <summary>
    /// Counterpart of the rename: keeps DisplayName and replaces Value at index, with the same null
    /// and range behaviour.
    /// </summary>
    internal static ValueOptions<T>? UpdateOneOfOption<T>(ValueOptions<T>? items, int index, T newValue)
    {
        if (items == null)
        {
            return null;
        }

        var list = items.Options.ToList();
        list[index] = new ValueOption<T>(list[index].DisplayName, newValue);
        return new ValueOptions<T>(list.ToImmutableList());
    }
}
