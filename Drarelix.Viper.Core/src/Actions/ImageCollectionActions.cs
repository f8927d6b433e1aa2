using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Services.Api;
using Brirotra;

namespace Drarelix.Viper.Core.Actions;

/// <summary>
///     Actions for image collection nodes and related settings.
/// </summary>
public static class ImageCollectionActions
{
    /// <summary>
    ///     Sets the target folder of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="id">The image collection document id.</param>
    /// <param name="path">The target folder path.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionDocumentTargetFolder(this ActionContext<State, Command> context, DocumentId id, FileSystemPath path, bool updateParentDocument = false)
    {
        // Returns the context unchanged when the id is missing or names a document of another
        // kind, so a stale or wrong id is a no-op rather than an error.
        var state = context.State;
        if (!state.Documents.TryGet(id, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        // Get the base path of the project
        if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;

        // ParentPath may be null, for example for a project file with no parent folder; then the
        // path is stored exactly as given.
        var basePath = project.FilePath.ParentPath;

        // If the new fileName is relative to the project base path, adjust it
        if (basePath != null && path.IsChildOf(basePath.Value))
            path = path.RelativeTo(basePath.Value);
        
        var unitId = imageCollection.Node.Info.OwnerUnitId;
        var nodeId = imageCollection.Node.Id;
        // The parent compound unit document is found by the unit that owns the node. If no
        // document is open for that unit, only this document changes.
        if (updateParentDocument && project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
        {
            context = context.SetCompoundUnitDocumentImageCollectionNodeParentFolder(parentDocument.DocumentId, nodeId, path);
            // State is re-read after the parent update, so the write below builds on the state
            // that includes it. Using the earlier snapshot would drop the parent change.
            state = context.State;
        }
        
        var node = imageCollection.Node with { TargetFolder = path };
        var documents = state.Documents.Set(id, imageCollection with { Node = node });
        var newState = state with { Documents = documents };

        // Changing the folder reloads the session list from the new location.
        return context.WithState(newState).LoadImageCollectionNode(id);
    }

    /// <summary>
    ///     Sets the file name template of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="id">The image collection document id.</param>
    /// <param name="fileNameTemplate">The file name template.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionDocumentFileNameTemplate(this ActionContext<State, Command> context, DocumentId id, string fileNameTemplate, bool updateParentDocument = false)
    {
        var state = context.State;
        if (!state.Documents.TryGet(id, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;

        var unitId = imageCollection.Node.Info.OwnerUnitId;
        var nodeId = imageCollection.Node.Id;
        // The parent is updated first and the state is re-read, in the same order as for the
        // target folder.
        if (updateParentDocument && project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
        {
            context = context.SetCompoundUnitDocumentImageCollectionNodeFileNameTemplate(parentDocument.DocumentId, nodeId, fileNameTemplate);
            state = context.State;
        }
        
        var node = imageCollection.Node with { FileNameTemplate = fileNameTemplate };
        var documents = state.Documents.Set(id, imageCollection with { Node = node });
        var newState = state with { Documents = documents };

        // The session list is reloaded after every settings change, even when the change does not
        // move the folder.
        return context.WithState(newState).LoadImageCollectionNode(id);
    }

    /// <summary>
    ///     Sets the camera burst mode of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="id">The image collection document id.</param>
    /// <param name="burstMode">True to enable burst mode, false to disable.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionDocumentCameraBurstMode(this ActionContext<State, Command> context, DocumentId id, bool burstMode, bool updateParentDocument = false)
    {
        var state = context.State;
        if (!state.Documents.TryGet(id, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;

        var unitId = imageCollection.Node.Info.OwnerUnitId;
        var nodeId = imageCollection.Node.Id;
        if (updateParentDocument && project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
        {
            // Same sequence as the other setters: the parent document first, then re-read the
            // state, then this document.
            context = context.SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(parentDocument.DocumentId, nodeId, burstMode);
            state = context.State;
        }

        var node = imageCollection.Node with { BurstMode = burstMode };
        var documents = state.Documents.Set(id, imageCollection with { Node = node });
        var newState = state with { Documents = documents };

        return context.WithState(newState).LoadImageCollectionNode(id);
    }

    /// <summary>
    ///     Sets the camera burst mode of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="id">The image collection document id.</param>
    /// <param name="burstMode">True to enable burst mode, false to disable.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionCameraBurstMode(this ActionContext<State, Command> context, DocumentId id, bool burstMode, bool updateParentDocument = false)
    {
        // Same as SetImageCollectionDocumentCameraBurstMode, step for step.
        var state = context.State;
        if (!state.Documents.TryGet(id, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;

        var unitId = imageCollection.Node.Info.OwnerUnitId;
        var nodeId = imageCollection.Node.Id;
        if (updateParentDocument && project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
        {
            context = context.SetCompoundUnitDocumentImageCollectionNodeCameraBurstMode(parentDocument.DocumentId, nodeId, burstMode);
            state = context.State;
        }
        
        var node = imageCollection.Node with { BurstMode = burstMode };
        var documents = state.Documents.Set(id, imageCollection with { Node = node });
        var newState = state with { Documents = documents };

        return context.WithState(newState).LoadImageCollectionNode(id);
    }
    
    
    /// <summary>
    ///     Sets the image collection file type of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="id">The image collection document id.</param>
    /// <param name="fileType">The image collection file type.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionDocumentFileType(this ActionContext<State, Command> context, DocumentId id, ImageFileType fileType, bool updateParentDocument = false)
    {
        var state = context.State;
        
        if (!state.Documents.TryGet(id, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        // A missing project makes the whole call a no-op, even when updateParentDocument is false.
        if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;
        
        var unitId = imageCollection.Node.Info.OwnerUnitId;
        var nodeId = imageCollection.Node.Id;
        if (updateParentDocument && project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
        {
            context = context.SetCompoundUnitDocumentImageCollectionNodeFileType(parentDocument.DocumentId, nodeId, fileType);
            state = context.State;
        }

        var node = imageCollection.Node with { FileType = fileType };
        var documents = state.Documents.Set(id, imageCollection with { Node = node });
        var newState = state with { Documents = documents };

        return context.WithState(newState).LoadImageCollectionNode(id);
    }

    /// <summary>
    ///     Sets the selected camera of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="documentId">The image collection document id.</param>
    /// <param name="cameraId">The camera id.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionNodeSelectedCamera(this ActionContext<State, Command> context, DocumentId documentId, CameraId? cameraId, bool updateParentDocument = false)
    {
        var state = context.State;
        if (!state.Documents.TryGet(documentId, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;

        // Unlike the setters above, the project is looked up only when the parent is updated, and
        // sessions are not reloaded afterwards.
        if (updateParentDocument)
        {
            // When the parent update is requested but the project is missing, this document is
            // left unchanged too.
            if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
                return context;
            
            var unitId = imageCollection.Node.Info.OwnerUnitId;
            var nodeId = imageCollection.Node.Id;
            if (project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
            {
                context = context.SetCompoundUnitDocumentImageCollectionSelectedCamera(parentDocument.DocumentId, nodeId, cameraId);
                state = context.State;
            }

        }
        var updatedImageCollection = imageCollection with { Node = imageCollection.Node with { SelectedCamera = cameraId } };
        return context.WithState(state with { Documents = state.Documents.Set(documentId, updatedImageCollection) });
    }

    /// <summary>
    ///     Sets the selected camera settings of an image collection document.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="documentId">The image collection document id.</param>
    /// <param name="settings">The camera settings.</param>
    /// <param name="updateParentDocument">True to update the parent document.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetImageCollectionNodeSelectedCameraSettings(this ActionContext<State, Command> context,
        DocumentId documentId,
        CameraSettings settings, bool updateParentDocument = false)
    {
        var state = context.State;
        if (!state.Documents.TryGet(documentId, out var document) || document is not Document.ViperImageCollection imageCollection)
            return context;
        
        // Same structure as the selected-camera setter: the project is needed only for the parent
        // update, and there is no reload.
        if (updateParentDocument)
        {
            if (!state.Projects.TryGetValue(imageCollection.ProjectId, out var project))
                return context;
            
            var unitId = imageCollection.Node.Info.OwnerUnitId;
            var nodeId = imageCollection.Node.Id;
            if (project.UnitDocumentStates.TryGetValue(unitId, out var parentDocument))
            {
                context = context.SetCompoundUnitDocumentImageCollectionCameraSettings(parentDocument.DocumentId, nodeId, settings);
                state = context.State;
            }
        }
        var updatedImageCollection = imageCollection with { Node = imageCollection.Node with { SelectedCameraSettings = settings } };
        return context.WithState(state with { Documents = state.Documents.Set(documentId, updatedImageCollection) });
    }

    /// <summary>
    ///     Loads an image collection document node.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="documentId">The image collection document id.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> LoadImageCollectionNode(this ActionContext<State, Command> context, DocumentId documentId)
    {
        if (!context.State.Documents.TryGet(documentId, out var document) ||
            document is not Document.ViperImageCollection imageCollection)
            return context;

        // Bails out without issuing a load command when the document, the project or the project
        // folder is missing.
        if (!context.State.Projects.TryGetValue(imageCollection.ProjectId, out var project) || project is null)
            return context;

        if (!project.FilePath.ParentPath.HasValue)
            return context;

        var targetFolder = imageCollection.Node.TargetFolder;
        // A relative target folder is resolved against the project folder. For example, /p plus
        // img gives /p/img.
        if (!targetFolder.IsAbsolute)
            targetFolder = project.FilePath.ParentPath.Value.CombineWith(targetFolder);

        // The result comes back later through OnLoadImageSessionsSucceeded or
        // OnLoadImageSessionsFailed, keyed by documentId.
        return context.WithCommand(new Command.LoadImageSessions(targetFolder, documentId));
    }

    /// <summary>
    ///     Handles successful loading of image sessions.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="documentId">The document id.</param>
    /// <param name="sessionFiles">The list of session files.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> OnLoadImageSessionsSucceeded(this ActionContext<State, Command> context, DocumentId documentId, List<FileSystemPath> sessionFiles)
    {
        // The document may have closed while loading ran; in that case the result is dropped.
        if (!context.State.Documents.TryGet(documentId, out var document) ||
            document is not Document.ViperImageCollection imageCollection)
            return context;

        // Replaces the whole session list rather than merging, so files that were removed
        // disappear from it.
        var updatedImageCollection = imageCollection with { SessionFiles = sessionFiles.ToImmutableList() };
        var value = context.State with { Documents = context.State.Documents.Set(imageCollection.Id, updatedImageCollection) };
        return context.WithState(value);
    }

    /// <summary>
    ///     Handles failed loading of image sessions.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="exception">The exception that occurred.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> OnLoadImageSessionsFailed(this ActionContext<State, Command> context, Exception exception)
    {
        return context.ShowErrorDialog(exception.Message);
    }

    /// <summary>
    ///     Handles successful deletion of image sessions.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="nodeId">The node id.</param>
    /// <param name="documentId">The document id.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> OnDeleteImageSessionsSucceeded(this ActionContext<State, Command> context, NodeId nodeId, DocumentId documentId)
    {
        if (!context.State.Documents.TryGet(documentId, out var document) ||
            document is not Document.ViperImageCollection imageCollection)
            return context;

        if (!context.State.Projects.TryGetValue(imageCollection.ProjectId, out var project))
            return context;

        var parentFolder = project.FilePath.ParentPath;
        var targetFolder = imageCollection.Node.TargetFolder;
        
        // Unlike LoadImageCollectionNode, a missing project folder does not stop the reload; the
        // relative folder is then passed on unresolved.
        if (!targetFolder.IsAbsolute && parentFolder.HasValue)
            targetFolder = parentFolder.Value.CombineWith(targetFolder);

        // After a deletion the list is reloaded from disk instead of being edited in memory.
        return context.WithCommand(new Command.LoadImageSessions(targetFolder, documentId));
    }

    /// <summary>
    ///     Handles failed deletion of image sessions.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="exception">The exception that occurred.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> OnDeleteImageSessionsFailed(this ActionContext<State, Command> context, Exception exception)
    {
        return context.ShowErrorDialog(exception.Message);
    }
}
