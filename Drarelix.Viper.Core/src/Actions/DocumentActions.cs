/*
 * Opens, activates and closes editor documents by deriving new immutable states from an action
 * context and appending side-effect commands to it. Each Open method funnels into the generic
 * OpenDocument. OpenDocument either reuses a matching document of the same type or allocates a new
 * id, and it always finishes through SetActiveDocumentId. SetActiveDocumentId recomputes which
 * property-grid key stays selected and can chain a unit-file reload request. CloseDocument removes
 * a document, cleans up its per-type state or local binary, and picks a fallback active document
 * through the same method.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core.Actions;

public static class DocumentActions
{
    /// <summary>
    /// Returns early when the id is already active, so re-activating neither resets the
    /// property-grid selection nor asks again for a pending reload. A null id clears the active
    /// document.
    /// </summary>
    public static ActionContext<State, Command> SetActiveDocumentId(this ActionContext<State, Command> context, DocumentId? documentId)
    {
        var state = context.State;

        if (state.ActiveDocumentId == documentId)
        {
            return context;
        }

        // A node key belongs to the previously active unit document, so it is dropped. Other key
        // kinds carry over unless a branch below replaces them.
        var lastSelectedPropertyGridKey = state.LastSelectedPropertyGridKey is PropertyGridKey.Node
            ? null
            : state.LastSelectedPropertyGridKey;
        Func<ActionContext<State, Command>, ActionContext<State, Command>>? actionsToTriggerFileReload = null;

        // An unknown id is still stored as the active id; the selection only loses its node key.
        if (documentId is { } id && state.Documents.TryGet(id, out var document))
        {
            if (document is Document.CompoundUnit unitDocument &&
                state.Projects.TryGetValue(unitDocument.ProjectId, out var project) &&
                project.UnitDocumentStates.TryGetValue(unitDocument.UnitId, out var unitDocumentState))
            {
                // Restores the unit's own node selection. If that node id is no longer in the
                // unit, the key computed above is kept.
                if (unitDocumentState.PropertyGridNodeId is { } nodeId &&
                    unitDocumentState.Unit.Nodes.TryGetNode(nodeId, out var node))
                {
                    lastSelectedPropertyGridKey = new PropertyGridKey.Node(id, nodeId, node.Type);
                }

                // A reload is requested only when the unit state also knows its file path.
                if (unitDocumentState?.HasPendingReload == true)
                {
                    if (unitDocumentState.UnitFilePath is { } unitFilePath)
                    {
                        // Kept as a delegate so the reload request runs against the context in
                        // which this document is already active.
                        actionsToTriggerFileReload = ctx =>
                            ctx.AskForUnitFileReload(unitDocument.ProjectId, id, unitFilePath);
                    }
                }
            }
            else if (document is Document.ViperImageCollection)
            {
                lastSelectedPropertyGridKey = new PropertyGridKey.ImageCollection(document.Id);
            }
        }

        var newState = state with { ActiveDocumentId = documentId, LastSelectedPropertyGridKey = lastSelectedPropertyGridKey };

        var newContext = context.WithState(newState);
        // Any reload request is appended after the state change, so its command follows the
        // activation.
        return actionsToTriggerFileReload is null
             ? newContext
            : actionsToTriggerFileReload(newContext);
    }

    /// <summary>
    /// Reuses an open project document for the same project instead of creating a second one.
    /// </summary>
    internal static ActionContext<State, Command> OpenProjectDocument(this ActionContext<State, Command> context, ProjectId projectId)
    {
        return context.OpenDocument(
            id => new Document.Project(id, projectId),
            out var id,
            document => document.ProjectId == projectId);
    }

    internal static ActionContext<State, Command> OpenCompoundUnitDocument(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        Unit.Compound unit,
        DateTime lastModified,
        Brirotra.FileSystemPath? unitFilePath,
        RelativeNodePath? relativeNodePath,
        bool isGenerated = false)
    {
        // The unit document state is created or updated whether the document was reused or newly
        // created, so reopening refreshes the unit, timestamp, path and node path.
        return context
            .OpenDocument(
                id => new Document.CompoundUnit(id, projectId, unit.Id),
                out var documentId,
                document => document.UnitId == unit.Id && document.ProjectId == projectId)
            .CreateOrUpdateCompoundUnitDocumentState(documentId, projectId, unit, lastModified, unitFilePath, relativeNodePath, isGenerated);
    }

    internal static ActionContext<State, Command> OpenViperImageCollectionDocument(
        this ActionContext<State, Command> context,
        ProjectId projectId,
        Node.ImageCollection node,
        IImmutableList<string> predefinedLabels)
    {
        // Matching compares owner unit, node id and project, so the same node opened under another
        // project gets its own document. Image sessions are loaded again even when an existing
        // document is reused.
        return context
            .OpenDocument(
                id => new Document.ViperImageCollection(id, projectId, node, predefinedLabels),
                out var documentId,
                document =>
                    document.Node.Info.OwnerUnitId == node.Info.OwnerUnitId &&
                    document.Node.Id == node.Id &&
                    document.ProjectId == projectId)
            .WithCommand(new Command.LoadImageSessions(node.TargetFolder, documentId));
    }

    internal static ActionContext<State, Command> OpenViperSessionDocument(
        this ActionContext<State, Command> context,
        string title,
        GraphExecutionContext graphExecutionContext,
        Brirotra.FileSystemPath? localServerFilePath)
    {
        var sessionInfo = new ViperSessionInfo(graphExecutionContext, localServerFilePath);

        // IsUsableBy writes this inside the reuse predicate. Because the lambda captures it, it
        // holds what the last evaluated call stored, and it stays null when no preview tab was
        // tested.
        Brirotra.FileSystemPath? oldLocalServerFilePath = null;
        // Only a preview-tab session whose info IsUsableBy the new one is reused, and it then
        // takes the new title and session info. A newly created session document starts as a
        // preview tab.
        var newContext = context
            .OpenDocument(
                id => new Document.ViperSession(id, title, true, sessionInfo),
                out var documentId,
                document => document.IsPreviewTab && document.SessionInfo!.IsUsableBy(sessionInfo, out oldLocalServerFilePath),
                document => document with { Title = title, SessionInfo = sessionInfo });

        // The previous local server binary is deleted only when it differs from the new path, so a
        // reused session that keeps the same file still has it.
        if (oldLocalServerFilePath is { } fileToDelete && localServerFilePath != fileToDelete)
        {
            return newContext.WithCommand(new Command.DeleteBinary(fileToDelete));
        }
        else
        {
            return newContext;
        }
    }

    /// <summary>
    /// Ignores ids that are missing or that belong to a non-session document.
    /// </summary>
    public static ActionContext<State, Command> SetViperSessionDocumentIsPreviewTab(
    this ActionContext<State, Command> context,
    DocumentId documentId,
    bool isPreviewTab)
    {
        var state = context.State;

        if (!state.Documents.TryGet(documentId, out var document)
            || document is not Document.ViperSession sessionDocument)
        {
            return context;
        }

        var newState = state with
        {
            Documents = state.Documents.Set(documentId, sessionDocument with { IsPreviewTab = isPreviewTab })
        };

        return context.WithState(newState);
    }

    public static ActionContext<State, Command> CloseDocument(this ActionContext<State, Command> context, DocumentId documentId)
    {
        var state = context.State;
        var newState = state with { Documents = state.Documents.Remove(documentId) };

        // If the closed document was active, the first remaining id becomes active. Otherwise the
        // current active id is kept, and a null active id stays null. For example, with A, B and C
        // open and B active, closing B activates whichever of A and C the Ids sequence yields
        // first.
        var newActiveDocumentId = state.ActiveDocumentId != documentId
            ? state.ActiveDocumentId
            : null;

        if (state.ActiveDocumentId is not null
            && newActiveDocumentId is null
            && newState.Documents.Ids.Any())
        {
            newActiveDocumentId = newState.Documents.Ids.First();
        }

        // The document is looked up in the old state because newState no longer holds it.
        if (state.Documents.TryGet(documentId, out var document))
        {
            if (document is Document.CompoundUnit unitDocument)
            {
                // Besides dropping the document, the per-unit document state kept under its
                // project is removed.
                return context.WithState(newState)
                    .RemoveCompoundUnitDocumentState(unitDocument.ProjectId, unitDocument.UnitId)
                    .SetActiveDocumentId(newActiveDocumentId);
            }
            else
            {
                // A session document that owns a local server binary queues its deletion; other
                // document kinds need no cleanup here.
                if (document is Document.ViperSession viperSession &&
                    viperSession.SessionInfo?.LocalServerFilePath is { } fileToDelete)
                {
                    return context.WithState(newState)
                        .WithCommand(new Command.DeleteBinary(fileToDelete))
                        .SetActiveDocumentId(newActiveDocumentId);
                }
            }
        }

        return context.WithState(newState)
            .SetActiveDocumentId(newActiveDocumentId);
    }

    // Open document.
    // If no reusable document exists a new document is created.
    // If at least one document of requested type exists reuse among all candidates for reuse,
    // where candidate is determined by optional predicate.
    private static ActionContext<State, Command> OpenDocument<TDocument>(
        this ActionContext<State, Command> context,
        Func<DocumentId, TDocument> createNewDocument,
        out DocumentId documentId,
        Func<TDocument, bool>? isDocumentReusable = null,
        Func<TDocument, TDocument>? updateReusedDocument = null)
        where TDocument : Document
    {
        var state = context.State;

        // Without a predicate nothing is reusable, and a new document is always created.
        if (isDocumentReusable is not null)
        {
            // Only documents of the requested type are candidates, and the first match in value
            // order wins.
            var alternativeDocument = state.Documents.Entities.Values
                .OfType<TDocument>()
                .FirstOrDefault(isDocumentReusable);

            if (alternativeDocument != null)
            {
                documentId = alternativeDocument.Id;

                if (updateReusedDocument != null)
                {
                    var newDocument = updateReusedDocument(alternativeDocument);
                    // An update equal to the existing document leaves the collection untouched; in
                    // both cases the reused document is activated.
                    if (newDocument != alternativeDocument)
                    {
                        var newState = state with { Documents = state.Documents.Set(alternativeDocument.Id, newDocument) };
                        return context
                            .WithState(newState)
                            .SetActiveDocumentId(documentId);
                    }
                }
                return context.SetActiveDocumentId(documentId);
            }
        }

        // New numbers continue from the highest number across every document type: existing
        // numbers 1 and 4 give 5, and an empty collection starts at 1. A number freed by closing
        // the highest document is handed out again.
        var newId = state.Documents.Ids.Any() ? state.Documents.Ids.MaxBy(i => i.Id).Id + 1 : 1;
        // The type name becomes part of the id, so two documents share an id only if both type and
        // number match.
        documentId = new DocumentId(typeof(TDocument).Name, newId);
        var newDocumentState = createNewDocument(documentId);
        var newDocuments = state with { Documents = state.Documents.Add(documentId, newDocumentState) };
        return context.WithState(newDocuments)
            .SetActiveDocumentId(documentId);
    }
}
