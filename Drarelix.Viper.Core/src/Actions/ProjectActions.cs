using GalnoZo.Embryo.Core;
using Brirotra;
using Drarelix.Viper.Core.Actions.Tasks;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Document;
using Project = Drarelix.Viper.Model.Project;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using static Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Core.Actions;

public static class ProjectActions {
    public static ActionContext<State, Command> EnsureProjectIsLoaded(this ActionContext<State, Command> context, FileSystemPath projectFilePath) {
        var state = context.State;


        var project = state.FindProject(projectFilePath);

        if (project is not null) {
            return context;
        }

        // A path that lies inside an already known project is not loaded as a project of its own.
        var projectContainingUnit = state.FindProjectContainingPath(projectFilePath);

        if (projectContainingUnit is not null) {
            return context;
        }

        return context.StartNewLoadProjectTask(projectFilePath, false);
    }

    public static ActionContext<State, Command> ShowProjectMessages(this ActionContext<State, Command> context, FileSystemPath projectFilePath) {
        var project = context.State.FindProject(projectFilePath);

        if (project is null) {
            return context;
        }

        return context.OpenProjectDocument(project.Id);
    }

    /// <summary>
    /// Explicitly reloads a project from disk, using the project's current file path.
    /// </summary>
    /// <param name="projectFilePath"></param>
    public static ActionContext<State, Command> ReloadProject(this ActionContext<State, Command> context, FileSystemPath projectFilePath) {
        var project = context.State.FindProject(projectFilePath);

        if (project is null) {
            return context;
        }

        // This reloads from the stored FilePath, not the argument. The true flag marks it as a
        // reload rather than a first load.
        return context.StartNewLoadProjectTask(project.FilePath, true);
    }

    public static ActionContext<State, Command> OnNewProjectCreated(this ActionContext<State, Command> context, FileSystemPath projectFilePath) {
        var existingProject = context.State.FindProject(projectFilePath);
        if (existingProject is not null) {
            // Any project already known at this path is removed first, so the new one loads fresh
            // and modified documents of the old one are kept as deleted.
            context = context.DeleteProject(existingProject.Id);
        }
        return context
            .StartNewLoadProjectTask(projectFilePath, false)
            .OpenUnitFile(projectFilePath.ParentPath!.Value.CombineWith("Main.imunit"));
    }

    internal static ActionContext<State, Command> OnProjectReloaded(this ActionContext<State, Command> context, Project newProject) {
        var deletedUnitFilePaths = new List<FileSystemPath>();
        var documentReloads = new List<(DocumentId DocumentId, Unit.Compound Unit, FileSystemPath UnitFilePath, DateTime LastModified)>();
        var documentIdsToClose = new List<DocumentId>();
        // The lambda sees the old project just before it is replaced. It only collects work into
        // the three lists, and that work is applied after the new project is in the state, so the
        // follow-up actions operate on the new units.
        context = context.UpdateProject(newProject.Id, project => {
            // do the udpate inside here, because we need access to the old project state
            foreach (var (unitId, documentState) in project.UnitDocumentStates) {
                if (documentState.UnitFilePath is { } unitFilePath) {
                    // A document is reloaded only when its unit still exists as a compound unit
                    // and its file reached the Loaded state. Anything else, including a file still
                    // loading or failing, counts as deleted.
                    if (newProject.ProjectUnits.TryGetValue(unitId, out var unit) && unit is Unit.Compound compoundUnit && newProject.ProjectUnitFileStates.TryGetValue(unitFilePath, out var unitFileState) && unitFileState is UnitFileState.Loaded loaded) {
                        // the unit still exists and was reloaded: we'll mark it as reloaded after the caminl update to make sure
                        // that links to the unit are updated
                        documentReloads.Add((documentState.DocumentId, compoundUnit, unitFilePath, loaded.LastModified));
                    } else {
                        // the unit was deleted
                        deletedUnitFilePaths.Add(unitFilePath);
                    }
                } else if (documentState.IsReadOnly || documentState.IsGenerated) {
                    // this document was kept up to date only by
                    // updates that would have been reflected on the compound unit above
                    // One exception though: if the unit is no longer bundled at all in this
                    // new version of the project (it may be bundled with a different version), then
                    // we need to close the document and let the user know.
                    // Users can still open copies of non-bundled units from previous installation or
                    // from their own sources.

                    if (newProject.FindUnit(documentState.Unit.Id) is null) {
                        // Read-only or generated documents have no file. They are closed only when
                        // the new project no longer has their unit at all.
                        documentIdsToClose.Add(documentState.DocumentId);
                    }
                } else {
                    // this document's dirty changes must not be overwritten
                }
            }

            // Document bookkeeping and OverwriteAllFiles carry over from the old project, because
            // the freshly loaded one does not know about open documents. Linking is always
            // requested after a reload.
            return newProject with { UnitDocumentStates = project.UnitDocumentStates, OverwriteAllFiles = project.OverwriteAllFiles, NeedsLinking = true };
        });

        // Deletions, then closes, then reloads. Each step replaces the context, so later steps see
        // the effects of earlier ones.
        foreach (var deletedUnitFilePath in deletedUnitFilePaths) {
            context = context.DeleteUnitFileFromProject(newProject.Id, deletedUnitFilePath);
        }

        foreach (var documentId in documentIdsToClose) {
            context = context.CloseDocument(documentId);
        }

        foreach (var (documentId, unit, unitFilePath, lastModified) in documentReloads) {
            // Passing false means a reload never opens a new document, it only refreshes the one
            // already open.
            context = context.OnUnitDocumentReloaded(newProject.Id, documentId, unit, unitFilePath, lastModified, false);
        }

        return context;

    }

    internal static ActionContext<State, Command> AddLoadedProject(this ActionContext<State, Command> context, Project project) {
        var oldState = context.State;
        var documents = oldState.Documents;

        // look for deleted units that haven't been reloaded, and save their ids so that they can be preserved rather than regenerated
        foreach (var document in documents.Entities.Values.OfType<Document.CompoundUnit>()) {
            // This pairs with DeleteProject. A modified document kept with a DeletedState is
            // reattached when the reloaded project again has a path for the same unit id, so the
            // unsaved work keeps its unit id.
            if (document.ProjectId == project.Id && document.DeletedState is not null && project.ProjectUnitPaths.ContainsKey(document.UnitId)) {
                // this document was deleted, but it was appparently reloaded (it has a unit path in the new version of the project)
                // so restore it with the same unit id and persist it id
                project = project with { UnitDocumentStates = project.UnitDocumentStates.Add(document.UnitId, document.DeletedState) };
                // Clearing DeletedState means a later DeleteProject or load does not restore the
                // same document twice.
                documents = documents.Set(document.Id, document with { DeletedState = null }); // no longer considered deleted
            }
        }

        // SetItem overwrites any project already stored under this id.
        var newState = oldState with { Projects = oldState.Projects.SetItem(project.Id, project), Documents = documents };

        return context.WithState(newState);
    }

    public static ActionContext<State, Command> LinkProject(this ActionContext<State, Command> context, ProjectId projectId) {
        // The link command captures the hardware from the state at the time of this call.
        return context.UpdateProject(projectId,
            p => p.StartLinkingProject(),
            p => new Command.LinkProjectAsync(p, context.State.Hardware));
    }

    public static ActionContext<State, Command> LinkAllProjects(this ActionContext<State, Command> context) {
        // This links every known project. With no projects the context is returned unchanged.
        foreach (var projectId in context.State.Projects.Keys) {
            context = context.LinkProject(projectId);
        }
        return context;
    }

    public static ActionContext<State, Command> OnLinkProjectSucceeded(this ActionContext<State, Command> context, ProjectId projectId, Drarelix.Viper.Model.LinkResults linkResults) {
        return context
            .UpdateProject(projectId, p => p.OnLinkingSucceeded(linkResults))
#pragma warning disable CS0618 // Type or member is obsolete - unfortunately the entire action is marked obsolete because one obsolete call was made within
            .UpdateUnitUi(linkResults.ProjectSnapshot, linkResults)
#pragma warning restore CS0618 // Type or member is obsolete
            ;
    }

    public static ActionContext<State, Command> OnLinkProjectFailed(this ActionContext<State, Command> context, ProjectId projectId, Exception exception) {
        return context
            .UpdateProject(projectId, p => p.OnLinkingFailed(exception));
    }

    public static ActionContext<State, Command> OpenUnitFile(this ActionContext<State, Command> context, FileSystemPath unitFilePath) {
        var state = context.State;

        // Since the wizard now allows writing the new unit file to a location not inside the project, we need to handle this case
        // When the user closes the project, all it's documents are closed
        // However, if the code wizard is still running, it may have a background task running for the project which had not yet completed
        // When the task completes, we'll try to load the project and the unit, but need to make sure we don't re-open it!

        var project = state.FindProjectContainingPath(unitFilePath);

        // No project owns this path. If a running project load covers its directory, the open is
        // deferred until that load finishes; otherwise the file opens as plain XML.
        if (project is null) {
            // check for a load task completing. If so, when it completes, try to open the unit then.
            var backgroundTask = state.BackgroundTasks.Entities.Values.FirstOrDefault(t => t.State is Actions.Tasks.LoadProjectTaskActions.LoadProjectTaskState loadState && unitFilePath.IsChildOf(loadState.ProjectFilePath.ParentPath!.Value));


            // the file is outside a project file: just open it in the workspace as a text/XML document
            if (backgroundTask is not null) {
                // queue up the unit file to open after the load project task finishes. If the project was already loaded, the project file
                // will take care of opening it on its own.
                return context.QueueUnitFileToOpen(backgroundTask.Id, unitFilePath);
            } else {
                return context.OpenDocumentFile(unitFilePath, ".xml");
            }
        }

        // While the file is loading, only the Open intent is recorded. This way the load
        // completion opens it once and never twice.
        if (project.ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) && fileState is UnitFileState.Loading loading) {
            if (loading.Open) {
                return context; // Nothing to do - we already have an intent to open the document when it's loaded
            } else {
                // make a note of the intent to open the document so we don't fire uniti file opened events twice
                return context.UpdateProject(project.Id, p => p with { ProjectUnitFileStates = p.ProjectUnitFileStates.SetItem(unitFilePath, loading with { Open = true }) });
            }
        }

        // The unit is already loaded, so a document opens directly without a reload.
        if (project.ProjectUnitIdsByPath.TryGetValue(unitFilePath, out var unitId)) {
            // we already have this unit loaded. Just open a new document for it.
            var unit = project.FindUnit(unitId);
            if (unit is not null) {
                if (unit is Unit.Compound compound) {
                    // DateTime.MinValue stands in when there is no Loaded file state to take a
                    // timestamp from.
                    DateTime lastModified = fileState is UnitFileState.Loaded loaded ? loaded.LastModified : DateTime.MinValue;
                    return context.OpenCompoundUnitDocument(project.Id, compound, lastModified, unitFilePath, null, false);
                } else {
                    return context.OpenDocumentFile(unitFilePath, ".xml");
                }
            }
        }

        // not yet loaded. Start loading the unit file, and when it's loaded, start opening the document.
        return context.LoadProjectUnitFile(project.Id, unitFilePath, true);
    }

    public static ActionContext<State, Command> StartUnitSession(this ActionContext<State, Command> context, FileSystemPath unitFilePath) {
        var project = context.State.FindProjectContainingPath(unitFilePath);

        if (project is null) {
            return context;
        }

        if (!project.ProjectUnitIdsByPath.TryGetValue(unitFilePath, out var unitId)) {
            return context;
        }

        if (!project.ProjectUnits.TryGetValue(unitId, out var unit) || unit is not Unit.Compound compoundUnit) {
            return context;
        }

        return context
            .StartNewCompileLocalServerTask(project, compoundUnit);
    }

    public static ActionContext<State, Command> AssignNewUnitId(this ActionContext<State, Command> context, FileSystemPath unitFilePath, Guid newGuid) {
        var project = context.State.FindProjectContainingPath(unitFilePath);

        if (project is null) {
            return context;
        }

        // A new id is given only to a compound unit whose file loaded as a duplicate of an
        // existing id. Any other state is ignored.
        if (!project.ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) || fileState is not UnitFileState.LoadedDuplicate { Unit: Unit.Compound unit }) {
            return context;
        }

        var newUnit = unit with { Id = new UnitId(newGuid.ToString()) };
        // The unit is rewritten to the same path under the new id.
        return context.SaveNewUnit(project.Id, newUnit, unitFilePath, false); // do not open it since we're already opening
    }

    ///<summary>
    /// Open a project library unit as a document
    /// </summary>
    public static ActionContext<State, Command> OpenLibraryUnit(this ActionContext<State, Command> context, FileSystemPath projectFilePath, UnitId unitId) {
        var project = context.State.FindProject(projectFilePath);

        if (project is null) {
            return context;
        }

        if (!project.LibraryUnits.TryGetValue(unitId, out var unit) || unit is not Unit.Compound compoundUnit) {
            return context;
        }

        return context.OpenCompoundUnitDocument(project.Id, compoundUnit, DateTime.MinValue, null, null, false);
    }

    ///<summary>
    /// Navigate to a given project library unit in the property grid
    /// </summary>
    public static ActionContext<State, Command> SelectLibraryUnit(this ActionContext<State, Command> context, FileSystemPath projectFilePath, Drarelix.Viper.Model.UnitId unitId) {
        var state = context.State;
        var project = state.FindProject(projectFilePath);

        if (project is null) {
            return context;
        }

        var newState = state with { LastSelectedPropertyGridKey = new PropertyGridKey.LibraryUnit(project.Id, unitId) };
        return context.WithState(newState);
    }


    ///<summary>
    /// Navigate to a builtin library unit in the property grid
    /// </summary>
    public static ActionContext<State, Command> SelectBuiltInLibraryUnit(this ActionContext<State, Command> context, UnitId unitId) {
        var state = context.State;

        var newState = state with { LastSelectedPropertyGridKey = new PropertyGridKey.BuiltInLibraryUnit(unitId) };
        return context.WithState(newState);
    }


    /// <summary>
    /// Navigate to given board in node explorer
    /// </summary>
    public static ActionContext<State, Command> SelectNodeExplorerBoard(this ActionContext<State, Command> context, BoardId boardId) {
        var state = context.State;

        var newState = state with { LastSelectedPropertyGridKey = new PropertyGridKey.NodeExplorerBoard(boardId) };
        return context.WithState(newState);
    }


    /// <summary>
    /// Navigate to given device in node explorer
    /// </summary>
    public static ActionContext<State, Command> SelectNodeExplorerDevice(this ActionContext<State, Command> context, BoardId boardId, DeviceId deviceId) {
        var state = context.State;

        var newState = state with { LastSelectedPropertyGridKey = new PropertyGridKey.NodeExplorerDevice(boardId, deviceId) };
        return context.WithState(newState);
    }

    public static ActionContext<State, Command> CreateCompoundUnitFile(this ActionContext<State, Command> context, FileSystemPath unitFilePath, Guid newGuid) {
        var project = context.State.FindProjectContainingPath(unitFilePath);

        var unit = Unit.Compound.CreateEmpty(new UnitId(newGuid.ToString()), UnitInfo.Empty);
        // With no containing project the id is null, and on success the file is only opened as a
        // plain document, not loaded as a unit.
        return context.SaveNewUnit(project?.Id, unit, unitFilePath, true);
    }

    internal static ActionContext<State, Command> SaveNewUnit(this ActionContext<State, Command> context, ProjectId? projectId, Unit.Compound unit, FileSystemPath filePath, bool open) {
        return context
            .WithCommand(new Command.SaveNewUnitAsync(projectId, unit, filePath, open));
    }

    public static ActionContext<State, Command> OnSaveNewUnitSucceeded(this ActionContext<State, Command> context, ProjectId? projectId, Unit.Compound unit, FileSystemPath filePath, DateTime lastModified, bool open) {
        // With a project, the new file is loaded into it and the open intent travels with the
        // load. Without one, it is opened directly or left alone.
        if (projectId is { } id) {
            return context
                .LoadProjectUnitFile(id, filePath, open);
        } else {
            if (open) {
                return context
                    .OpenDocumentFile(filePath, null);
            } else {
                // nothing to do
                return context;
            }
        }
    }
    public static ActionContext<State, Command> OnSaveNewUnitFailed(this ActionContext<State, Command> context, FileSystemPath filePath, Exception exception) {
        // doesn't matter, already logged and error handled at lower level

        return context;
    }

    ///<summary>
    /// Opens the native unit wizard dialog for the directory and name of the given unit file path.
    /// </summary>
    public static ActionContext<State, Command> CreateNativeUnitFile(this ActionContext<State, Command> context, FileSystemPath unitFilePath) {
        var project = context.State.FindProjectContainingPath(unitFilePath);
        return context
            .OpenNativeUnitWizardDialog(project, unitFilePath.ParentPath!.Value, unitFilePath.NameWithoutExtension);

    }

    /// <summary>
    /// Just start write worker
    /// </summary>
    internal static ActionContext<State, Command> CreateNativeUnit(this ActionContext<State, Command> context, ProjectId? projectId, FileSystemPath location, string unitName, string mainMethodName, bool open) {
        return context
            .WithCommand(new Command.CreateNativeUnitAsync(projectId, location, unitName, mainMethodName, open));
    }
    /// <summary>
    /// When this message reaches the state handler, just add a OpenUnitFile command to our own message queue
    /// </summary>
    public static ActionContext<State, Command> OnCreateNativeUnitSucceeded(this ActionContext<State, Command> context, ProjectId? projectId, FileSystemPath unitFilePath, Unit unit, FileSystemPath headerFilePath, DateTime lastModified, bool open) {
        // This continues only when the unit and header files sit in the same directory. Otherwise
        // nothing is updated or opened.
        if (unitFilePath.ParentPath is not { } unitDirectory || headerFilePath.ParentPath is not { } headerDirectory || headerDirectory != unitDirectory) {
            return context;
        }
        // With no project id, only the documents are opened and no project state changes.
        var contextWithProjectUpdated = projectId is not null ?
            context.UpdateProject(projectId.Value, p => p.OnProjectUnitSaved(unitFilePath, unit, lastModified))
            : context;
        
        if (open) {
            // we could just register the document to open, but for now, for consistency, let's use the regular workspace action
            return contextWithProjectUpdated
                .OpenDocumentFile(unitFilePath, ".xml")
                .OpenDocumentFile(headerFilePath, null);
        } else {
            return contextWithProjectUpdated;
        }
    }
    public static ActionContext<State, Command> OnCreateNativeUnitFailed(this ActionContext<State, Command> context, ProjectId? projectId, Exception exception) {
        return context
            .ShowErrorDialog(exception.Message);
    }

    internal static ActionContext<State, Command> DeleteProject(this ActionContext<State, Command> context, ProjectId projectId) {

        var state = context.State;

        if (state.Projects.TryGetValue(projectId, out var project) is false) {
            // project is not known: nothing to do
            return context;
        }

        var documents = state.Documents;
        var documentIdsToClose = new List<DocumentId>(); // old state
        var documentIdsThatWillBeConverted = new HashSet<DocumentId>();

        // delete compound units
        foreach (var documentState in project.UnitDocumentStates.Values) {
            if (documents.TryGet(documentState.DocumentId, out var document) && document is Document.CompoundUnit compoundUnitDocument) {
                // Modified documents survive project removal and carry their old document state in
                // DeletedState. Unmodified ones are simply closed.
                if (documentState.IsModified) {
                    // keep the document, but make it remember that it was deleted
                    compoundUnitDocument = compoundUnitDocument with { DeletedState = documentState };
                    // keep the document
                    documents = documents.Set(compoundUnitDocument.Id, compoundUnitDocument);
                    documentIdsThatWillBeConverted.Add(compoundUnitDocument.Id);
                    // will be converted when the project document is deleted
                } else {
                    // close the document to discard the unit.
                    // Don't delete it yet becuase we want to give the user the option to preserve the unsaved work
                    documentIdsToClose.Add(compoundUnitDocument.Id);
                }
            }
        }

        // close all child documents
        documentIdsToClose.AddRange(documents.Entities.Values.OfType<Document.Project>().Where(d => d.ProjectId == projectId).Select(d => d.Id));


        PropertyGridKey? selectedPropertyGridKeyAfterDelete;
        // The selection is dropped only if it points at this project's library units or at a node
        // in a document that is being kept as deleted. Any other selection survives.
        if (state.LastSelectedPropertyGridKey is PropertyGridKey.LibraryUnit { ProjectId: var selectedProjectId } && selectedProjectId == projectId) {
            // clear if it was selected
            selectedPropertyGridKeyAfterDelete = null;
        } else if (state.LastSelectedPropertyGridKey is PropertyGridKey.Node { DocumentId: var selectedNodeDocumentId } && documentIdsThatWillBeConverted.Contains(selectedNodeDocumentId)) {
            // clear if it was selected
            selectedPropertyGridKeyAfterDelete = null;
        } else {
            selectedPropertyGridKeyAfterDelete = state.LastSelectedPropertyGridKey;
        }
        // The project is removed before documents are closed, so the close actions already see a
        // state without it.
        var newState = state with { Projects = state.Projects.Remove(projectId), Documents = documents, LastSelectedPropertyGridKey = selectedPropertyGridKeyAfterDelete };

        context = context.WithState(newState);

        foreach (var documentId in documentIdsToClose) {
            context = context.CloseDocument(documentId);
        }

        return context;

    }



    internal static ActionContext<State, Command> DeleteDirectoryWithinProject(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath directoryToDelete) {
        return context
            .UpdateProject(projectId, p => p.OnDirectoryDeleted(directoryToDelete));
    }

    internal static ActionContext<State, Command> MoveProject(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath oldProjectDirectory, FileSystemPath newProjectDirectory) {
        // The refresh event is raised for the new directory only when the rename changed the
        // project.
        return context
            .UpdateProject(projectId, p => p.OnDirectoryRenamed(newProjectDirectory, oldProjectDirectory),
                _ => new Command.RaiseEvent(new Event.RefreshDirectoryRequested(newProjectDirectory)));

    }
    internal static ActionContext<State, Command> RenameDirectoryWithinProject(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath newDirectoryPath, FileSystemPath oldDirectoryPath) {
        return context
            .UpdateProject(projectId, p => p.OnDirectoryRenamed(newDirectoryPath, oldDirectoryPath));
    }


    internal static ActionContext<State, Command> LoadProjectUnitFile(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath unitFilePath, bool open = false) {
        return context
            .UpdateProject(projectId,
                p => p.StartLoadingProjectUnit(unitFilePath, open),
                _ => new Command.LoadProjectUnitAsync(projectId, unitFilePath));
    }


    internal static ActionContext<State, Command> DeleteUnitFileFromProject(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath unitFilePath) {
        return context
            .UpdateProject(projectId, p => p.OnUnitFileDeleted(unitFilePath));
    }

    internal static ActionContext<State, Command> RenameUnitFileInProject(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath newUnitFilePath, FileSystemPath oldUnitFilePath) {
        return context
            .UpdateProject(projectId, p => p.OnUnitFileRenamed(newUnitFilePath, oldUnitFilePath));
    }

    public static ActionContext<State, Command> OnLoadProjectUnitSucceeded(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath unitFilePath, Unit unit, DateTime lastModified) {

        bool open = false;
        DocumentId? documentId = null;
        // OnProjectUnitLoaded reports through out whether an open was requested and which document
        // already shows this unit.
        var newContext = context.UpdateProject(projectId, p => p.OnProjectUnitLoaded(unitFilePath, unit, lastModified, out open, out documentId));

        // An existing document for a compound unit is refreshed in place. Otherwise the file is
        // opened only when an open was requested.
        if (unit is Unit.Compound compoundUnit && documentId is { } _documentId) {
            return newContext.OnUnitDocumentReloaded(projectId, _documentId, compoundUnit, unitFilePath, lastModified, open);
        } else {
            if (open) {
                // Open the unittile file if it's not already open
                return newContext.OpenUnitFile(unitFilePath);
            } else {
                return newContext;
            }
        }
    }

    public static ActionContext<State, Command> OnLoadProjectUnitFailed(this ActionContext<State, Command> context, ProjectId projectId, FileSystemPath unitFilePath, Exception exception) {
        return context.UpdateProject(projectId, p => p.OnProjectUnitLoadFailed(unitFilePath, exception));

    }


    internal static ActionContext<State, Command> SaveCodeGenerationParams(this ActionContext<State, Command> context, ProjectId projectId, UnitId unitId, CodeGenerationParams codeGenerationParams) {
        if (!context.State.Projects.TryGetValue(projectId, out _)) {
            return context;
        }

        // The definition is written to disk only when SetCodeGenerationParams actually changed the
        // project.
        return context.UpdateProject(projectId, p => p.SetCodeGenerationParams(unitId, codeGenerationParams), p => new Command.SaveProjectDefinitionAsync(p.FilePath, p.ProjectDefinition));
    }

    public static ActionContext<State, Command> OnSaveProjectDefinitionFailed(this ActionContext<State, Command> context, FileSystemPath projectFilePath, Exception exception) {
        return context.ShowErrorDialog(exception.Message);
    }

    internal static ActionContext<State, Command> OnProjectDefinitionLoaded(this ActionContext<State, Command> context, ProjectId projectId, ProjectDefinition projectDefinition) {
        return context.UpdateProject(projectId, p => p with { ProjectDefinition = projectDefinition });
    }

    /// <summary>
    /// Atomically updates the project and carry out needed maintenance to avoid putting the project in an incomplete state where
    /// it needs linking, but have not yet been saved.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="update">A function that takes in the current project state and returns the updated project state.</param>
    /// <param name="updatedProjectCommandFactories"></param>
    /// <returns></returns>
    internal static ActionContext<State, Command> UpdateProject(this ActionContext<State, Command> context, ProjectId projectId, Func<Project, Project> update, params Func<Project, Command>[] updatedProjectCommandFactories) {
        var oldState = context.State;
        // Every caller funnels project changes through here, so an unknown project id is a silent
        // no-op. In that case none of the command factories run, and for example no
        // LoadProjectUnitAsync is issued.
        if (!oldState.Projects.TryGetValue(projectId, out Project oldProjValue)) {
            return context;
        }

        var updatedProject = update.Invoke(oldProjValue);
        // If the update hands back an equal project, the state is left as it is and no commands
        // are emitted. A factory's command therefore only goes out when the project actually
        // changed.
        if (updatedProject == oldProjValue) {
            return context; // No change
        }
        // Any change to the unit libraries, library units, project units or either path index
        // makes the project need linking again, even if the update forgot to say so. A flag that
        // is already true is never cleared here.
        if (updatedProject.NeedsLinking == false) {
            if (oldProjValue.UnitLibraries != updatedProject.UnitLibraries
                || oldProjValue.LibraryUnits != updatedProject.LibraryUnits
                || oldProjValue.ProjectUnits != updatedProject.ProjectUnits
                || oldProjValue.ProjectUnitPaths != updatedProject.ProjectUnitPaths
                || oldProjValue.ProjectUnitIdsByPath != updatedProject.ProjectUnitIdsByPath) {
                // Implicitly update the NeedsLinking flag.
                updatedProject = updatedProject with { NeedsLinking = true };
            }
        }

        // Command factories receive the project as stored, including the forced NeedsLinking, not
        // the raw result of the update.
        var newState = oldState with { Projects = oldState.Projects.SetItem(projectId, updatedProject) };
        return context
            .WithState(newState)
            .WithCommands(updatedProjectCommandFactories.Select(f => f.Invoke(updatedProject)));
    }

}
