/*
 * Holds an immutable snapshot of a project: units loaded from project files, units from libraries,
 * a load state per unit file, an editor document state per unit, and the last link results.
 * State-changing methods build a new Project with `with` and leave the original untouched. Most of
 * them return the same instance when nothing changed. Loading runs as StartLoadingProjectUnit
 * followed by OnProjectUnitLoaded or OnProjectUnitLoadFailed, and a completion is ignored unless
 * its path is still in the Loading state. Linking runs as StartLinkingProject followed by
 * OnLinkingSucceeded or OnLinkingFailed, guarded by IsLinking. Rename and delete events keep
 * ProjectUnitPaths and ProjectUnitIdsByPath inverse to each other, and they promote a file held as
 * LoadedDuplicate to Loaded once the unit owning its id is gone.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Brirotra;
using Drarelix.Viper.Fragments;
using Unit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Model;

/// <summary>
/// Abstracts away the file system and folder structure of a project. Can be passed around to background thread.
/// </summary>
public sealed record Project
{
    /// <summary>
    /// Positional-style constructor that copies each argument into its init-only property as given,
    /// with no validation; Deconstruct at the bottom returns the same fifteen values in the same
    /// order.
    /// </summary>
    public Project(ProjectId Id, FileSystemPath FilePath, ProjectDefinition ProjectDefinition, NodeLibrary NodeLibrary, System.Collections.Immutable.IImmutableList<UnitLibrary> UnitLibraries, System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> LibraryUnits, System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> ProjectUnits, System.Collections.Immutable.IImmutableDictionary<UnitId, FileSystemPath> ProjectUnitPaths, System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitId> ProjectUnitIdsByPath, System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitFileState> ProjectUnitFileStates, System.Collections.Immutable.IImmutableDictionary<UnitId, CompoundUnitDocumentState> UnitDocumentStates, LinkResults LinkResults, bool NeedsLinking, bool IsLinking, bool OverwriteAllFiles)
    {
        this.Id = Id;
        this.FilePath = FilePath;
        this.ProjectDefinition = ProjectDefinition;
        this.NodeLibrary = NodeLibrary;
        this.UnitLibraries = UnitLibraries;
        this.LibraryUnits = LibraryUnits;
        this.ProjectUnits = ProjectUnits;
        this.ProjectUnitPaths = ProjectUnitPaths;
        this.ProjectUnitIdsByPath = ProjectUnitIdsByPath;
        this.ProjectUnitFileStates = ProjectUnitFileStates;
        this.UnitDocumentStates = UnitDocumentStates;
        this.LinkResults = LinkResults;
        this.NeedsLinking = NeedsLinking;
        this.IsLinking = IsLinking;
        this.OverwriteAllFiles = OverwriteAllFiles;
    }

    public ProjectId Id { get; init; }

    public FileSystemPath FilePath { get; init; }

    public ProjectDefinition ProjectDefinition { get; init; }

    /// <summary>
    /// The main node library, completely resolved. Lookups into this library are locked until
    /// the library is fixed up
    /// </summary>
    public NodeLibrary NodeLibrary { get; init; }

    /// <summary>
    /// The main unit library, lazily resolved. This library is loaded in the background and the main thread
    /// can access it with concurency.
    /// </summary>
    public System.Collections.Immutable.IImmutableList<UnitLibrary> UnitLibraries { get; init; }

    /// <summary>
    /// Units that come from libraries rather than project files, by id. FindSavedUnit consults it
    /// only after ProjectUnits, so a project unit shadows a library unit with the same id.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> LibraryUnits { get; init; }

    /// <summary>
    /// All units in the project, by id.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> ProjectUnits { get; init; }

    /// <summary>
    /// All units in the project, by id.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<UnitId, FileSystemPath> ProjectUnitPaths { get; init; }

    /// <summary>
    /// All units in the project, by deduced path.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitId> ProjectUnitIdsByPath { get; init; }

    /// <summary>
    /// All units in the project, by deduced path.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitFileState> ProjectUnitFileStates { get; init; }

    /// <summary>
    /// Editor state per unit id, holding an in-memory Unit, its file path, an IsModified flag and
    /// an optional LinkedNodePath. FindUnit prefers this Unit over the saved one for ids that have
    /// a project path.
    /// </summary>
    public System.Collections.Immutable.IImmutableDictionary<UnitId, CompoundUnitDocumentState> UnitDocumentStates { get; init; }

    /// <summary>
    /// The queries below reach this through `?.` and compare with `== true`, so a null value makes
    /// them answer false.
    /// </summary>
    public LinkResults LinkResults { get; init; }

    /// <summary>
    /// StartLinkingProject clears this when a link run begins; otherwise it is set only through the
    /// constructor or a `with` expression.
    /// </summary>
    public bool NeedsLinking { get; init; }

    /// <summary>
    /// Guards the linking sequence: StartLinkingProject does nothing while it is true, and both
    /// completion handlers do nothing while it is false.
    /// </summary>
    public bool IsLinking { get; init; }

    public bool OverwriteAllFiles { get; init; }

    /// <summary>
    /// Moves the project file path and every unit path under oldDirectoryPath to newDirectoryPath.
    /// For example, with old /a and new /b, the unit at /a/x.unit is re-keyed to /b/x.unit in both
    /// path maps and in its document state. Unit contents in ProjectUnits are left untouched.
    /// </summary>
    public Project OnDirectoryRenamed(FileSystemPath newDirectoryPath, FileSystemPath oldDirectoryPath)
    {
        FileSystemPath newFilePath = FilePath.Rebase(oldDirectoryPath, newDirectoryPath);
        // Starts as true when the project file itself lives under the renamed directory, so that
        // change alone is enough to return a new instance.
        bool modified = newFilePath != FilePath;

        System.Collections.Immutable.IImmutableDictionary<UnitId, FileSystemPath> newProjectUnitPaths = ProjectUnitPaths;

        System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitId> newProjectUnitIdsByPath = ProjectUnitIdsByPath;
        System.Collections.Immutable.IImmutableDictionary<UnitId, CompoundUnitDocumentState> newUnitDocumentStates = UnitDocumentStates;

        // The Where is built over the dictionary captured before the loop, so reassigning
        // newProjectUnitIdsByPath inside the loop does not change what is being enumerated.
        foreach (var kvp in newProjectUnitIdsByPath.Where(kvp => kvp.Key.IsChildOf(oldDirectoryPath)))
        {
            var (filePath, unitId) = kvp;
            var newUnitFilePath = filePath.Rebase(oldDirectoryPath, newDirectoryPath);

            modified = true;
            newProjectUnitPaths = newProjectUnitPaths.SetItem(unitId, newUnitFilePath);
            // Removing the old key before setting the new one keeps the by-path map the exact
            // inverse of ProjectUnitPaths, with no stale entry left behind.
            newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(filePath).SetItem(newUnitFilePath, unitId);

            if (newUnitDocumentStates.TryGetValue(unitId, out var documentState))
            {
                // Open documents follow the file to its new path. A unit with no document state
                // gets no new entry.
                newUnitDocumentStates = newUnitDocumentStates.SetItem(unitId, documentState with { UnitFilePath = newUnitFilePath });
            }
        }

        var newProjectUnitFileStates = ProjectUnitFileStates;
        // Enumerates the pre-loop snapshot of the file states, just as the unit loop does, while
        // the updated map builds up in the variable.
        foreach (var kvp in newProjectUnitFileStates.Where(kvp => kvp.Key.IsChildOf(oldDirectoryPath)))
        {
            var (filePath, fileState) = kvp;
            var newUnitFilePath = filePath.Rebase(oldDirectoryPath, newDirectoryPath);

            modified = true;

            var newFileState = fileState;
            // A load in progress was keyed by the old path. Once that key is removed, a later
            // OnProjectUnitLoaded for the old path finds no Loading entry and is ignored, so the
            // moved file is shown as an error that the user can retry.
            if (newFileState is UnitFileState.Loading)
            {
                newFileState = new UnitFileState.LoadError("Loading aborted, try again");
            }

            newProjectUnitFileStates = newProjectUnitFileStates
                .Remove(filePath)
                .SetItem(newUnitFilePath, newFileState);
        }

        // Returning the same instance when nothing matched lets callers detect "no change" by
        // comparing references.
        if (!modified)
        {
            return this;
        }

        return this with
        {
            FilePath = newFilePath,
            ProjectUnitPaths = newProjectUnitPaths,
            ProjectUnitIdsByPath = newProjectUnitIdsByPath,
            ProjectUnitFileStates = newProjectUnitFileStates,
            UnitDocumentStates = newUnitDocumentStates,
        };
    }

    /// <summary>
    /// Unloads every unit whose file lies under directoryPath and drops those files' load states.
    /// It then promotes any LoadedDuplicate whose id no longer has a loaded unit, so the surviving
    /// copy becomes the unit for that id.
    /// </summary>
    public Project OnDirectoryDeleted(FileSystemPath directoryPath)
    {
        bool modified = false;

        var newProjectUnits = ProjectUnits;
        var newProjectUnitPaths = ProjectUnitPaths;
        var newProjectUnitIdsByPath = ProjectUnitIdsByPath;
        var newUnitDocumentStates = UnitDocumentStates;

        // Unloads units
        foreach (var kvp in newProjectUnitIdsByPath.Where(kvp => kvp.Key.IsChildOf(directoryPath)))
        {
            var (filePath, unitId) = kvp;

            // Unload
            modified = true;
            // The unit leaves all three maps together, so no map is left pointing at a deleted
            // file.
            newProjectUnits = newProjectUnits.Remove(unitId);
            newProjectUnitPaths = newProjectUnitPaths.Remove(unitId);
            newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(filePath);

            if (newUnitDocumentStates.TryGetValue(unitId, out var documentState))
            {
                // The document state is kept rather than removed, and it is flagged modified
                // because its backing file is gone.
                newUnitDocumentStates = newUnitDocumentStates.SetItem(unitId, documentState with { IsModified = true });
            }
        }

        var newProjectUnitFileStates = ProjectUnitFileStates;
        // One pass over the original file states both removes the entries for deleted files and
        // looks for duplicates to promote. Promotion checks newProjectUnits, which already
        // reflects the unloading done above.
        foreach (var kvp in newProjectUnitFileStates)
        {
            var (filePath, fileState) = kvp;

            if (filePath.IsChildOf(directoryPath))
            {
                modified = true;

                newProjectUnitFileStates = newProjectUnitFileStates.Remove(filePath);
            }
            else
            {
                // If the file state is a duplicate, load the duplicate
                if (fileState is UnitFileState.LoadedDuplicate { Unit: var unit } loadedDuplicate &&
                    !newProjectUnits.ContainsKey(unit.Id))
                {
                    // For example, if /a/u.unit held id X and /a is deleted, X was removed above,
                    // so a LoadedDuplicate at /b/u2.unit with id X becomes Loaded and X now maps
                    // to /b/u2.unit. Once X is set in newProjectUnits, any other duplicate of X
                    // fails the ContainsKey test, so at most one duplicate per id is promoted in a
                    // pass, namely the first in enumeration order.
                    modified = true;
                    // Set the duplicate as loaded.
                    newProjectUnitFileStates = newProjectUnitFileStates.SetItem(filePath, new UnitFileState.Loaded(loadedDuplicate.LastModified));
                    // Load the duplicate.
                    newProjectUnits = newProjectUnits.SetItem(unit.Id, unit);
                    newProjectUnitPaths = newProjectUnitPaths.SetItem(unit.Id, filePath);
                    // Reads the original ProjectUnitPaths, because newProjectUnitPaths already
                    // points at the duplicate. When the id was not mapped before, only the
                    // by-path entry for the duplicate is added.
                    if (ProjectUnitPaths.TryGetValue(unit.Id, out var unloadedPath))
                    {
                        newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(unloadedPath);
                    }
                    // Completes the inverse mapping for the promoted file, keeping the two path
                    // maps consistent.
                    newProjectUnitIdsByPath = newProjectUnitIdsByPath.SetItem(filePath, unit.Id);
                }
            }
        }

        if (!modified)
        {
            return this;
        }

        return this with
        {
            ProjectUnits = newProjectUnits,
            ProjectUnitPaths = newProjectUnitPaths,
            ProjectUnitIdsByPath = newProjectUnitIdsByPath,
            ProjectUnitFileStates = newProjectUnitFileStates,
            UnitDocumentStates = newUnitDocumentStates
        };
    }

    /// <summary>
    /// Marks a unit file as Loading and records whether it should open once loaded. A call
    /// repeating the current Loading state with the same flag returns this. Any other prior state,
    /// including Loaded, LoadError or a Loading state with the other flag, is replaced.
    /// </summary>
    public Project StartLoadingProjectUnit(
        FileSystemPath unitFilePath,
        bool open = false
    )
    {
        if (
            ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) &&
            fileState is UnitFileState.Loading loading &&
            loading.Open == open
        )
        {
            return this;
        }

        return this with
        {
            ProjectUnitFileStates = ProjectUnitFileStates.SetItem(
                unitFilePath,
                new UnitFileState.Loading(open)
            ),
        };
    }

    /// <summary>
    /// Applies a finished load, but only while the path is still Loading; a load cancelled by a
    /// rename or delete is discarded. On success it records the unit under its id and path and
    /// marks the file Loaded. Through the out parameters it reports the Open flag passed to
    /// StartLoadingProjectUnit and any document id already tied to this unit.
    /// </summary>
    public Project OnProjectUnitLoaded(
        FileSystemPath unitFilePath,
        Unit unit,
        DateTime lastModified,
        out bool open,
        out DocumentId? documentId
    )
    {
        // The outs are assigned first, so the early return leaves open false and documentId null.
        open = false;
        documentId = null;

        if (
            !(ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) && fileState is UnitFileState.Loading loading)
        )
        {
            return this;
        }

        open = loading.Open;

        // For example, if id X is already mapped to /a/u.unit and /b/copy.unit loads with id X,
        // only the file state of /b/copy.unit changes, to LoadedDuplicate. The unit maps keep
        // pointing at /a/u.unit. Reloading the same path with the same id does not count as a
        // duplicate.
        if (ProjectUnitPaths.TryGetValue(unit.Id, out var existingPath) && existingPath != unitFilePath)
        {
            // Duplicate
            return this with
            {
                ProjectUnitFileStates = ProjectUnitFileStates.SetItem(unitFilePath, new UnitFileState.LoadedDuplicate(lastModified, unit))
            };
        }

        // Looks up the document id by unit id first. If that fails, it falls back to the first
        // document state whose file path equals this path, in enumeration order.
        if (UnitDocumentStates.TryGetValue(unit.Id, out var documentState))
        {
            documentId = documentState.DocumentId;
        }
        else
        {
            var existingDocumentState = UnitDocumentStates.Values.FirstOrDefault(s => s.UnitFilePath == unitFilePath);
            if (existingDocumentState is not null)
            {
                documentId = existingDocumentState.DocumentId;
            }
        }

        return this with
        {
            ProjectUnits = ProjectUnits.SetItem(unit.Id, unit),
            ProjectUnitPaths = ProjectUnitPaths.SetItem(unit.Id, unitFilePath),
            ProjectUnitIdsByPath = ProjectUnitIdsByPath.SetItem(unitFilePath, unit.Id),
            ProjectUnitFileStates = ProjectUnitFileStates.SetItem(unitFilePath, new UnitFileState.Loaded(lastModified))
        };
    }

    /// <summary>
    /// Records a failed load as LoadError with the exception message, only while the path is still
    /// Loading. If the path already had a unit, as on a reload, that unit is removed from all three
    /// unit maps so a stale copy does not stay loaded.
    /// </summary>
    public Project OnProjectUnitLoadFailed(
        FileSystemPath unitFilePath,
        Exception exception
    )
    {
        if (!ProjectUnitFileStates.TryGetValue(unitFilePath, out var fileState) || fileState is not UnitFileState.Loading)
        {
            return this;
        }

        if (ProjectUnitIdsByPath.TryGetValue(unitFilePath, out var removedUnitId))
        {
            return this with
            {
                ProjectUnits = ProjectUnits.Remove(removedUnitId),
                ProjectUnitPaths = ProjectUnitPaths.Remove(removedUnitId),
                ProjectUnitIdsByPath = ProjectUnitIdsByPath.Remove(unitFilePath),
                ProjectUnitFileStates = ProjectUnitFileStates.SetItem(unitFilePath, new UnitFileState.LoadError(exception.Message))
            };
        }

        return this with
        {
            ProjectUnitFileStates = ProjectUnitFileStates.SetItem(unitFilePath, new UnitFileState.LoadError(exception.Message))
        };
    }

    /// <summary>
    /// Single-file version of OnDirectoryDeleted: it unloads the unit at unitFilePath, flags its
    /// open document modified, drops the file's load state and promotes a waiting duplicate of the
    /// freed id.
    /// </summary>
    public Project OnUnitFileDeleted(FileSystemPath unitFilePath)
    {
        var modified = false;

        var newProjectUnits = ProjectUnits;
        var newProjectUnitPaths = ProjectUnitPaths;
        var newProjectUnitIdsByPath = ProjectUnitIdsByPath;
        var newUnitDocumentStates = UnitDocumentStates;

        // Unloads unit
        if (ProjectUnitIdsByPath.TryGetValue(unitFilePath, out var unitId))
        {
            modified = true;
            newProjectUnits = newProjectUnits.Remove(unitId);
            newProjectUnitPaths = newProjectUnitPaths.Remove(unitId);
            newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(unitFilePath);

            if (newUnitDocumentStates.TryGetValue(unitId, out var documentState))
            {
                newUnitDocumentStates = newUnitDocumentStates.SetItem(unitId, documentState with { IsModified = true });
            }
        }

        var newProjectUnitFileStates = ProjectUnitFileStates;
        foreach (var kvp in newProjectUnitFileStates)
        {
            var (filePath, fileState) = kvp;

            // Exact path equality is required here, unlike the IsChildOf test used for
            // directories.
            if (filePath == unitFilePath)
            {
                modified = true;

                newProjectUnitFileStates = newProjectUnitFileStates.Remove(filePath);
            }
            else
            {
                // If the file state is a duplicate, load the duplicate
                if (fileState is UnitFileState.LoadedDuplicate { Unit: var unit } loadedDuplicate &&
                    !newProjectUnits.ContainsKey(unit.Id))
                {
                    // Same promotion as in OnDirectoryDeleted. It applies to any LoadedDuplicate
                    // whose id has no loaded unit after the unload above, not only to duplicates
                    // of the deleted file's id.
                    modified = true;
                    // Set the duplicate as loaded.
                    newProjectUnitFileStates = newProjectUnitFileStates.SetItem(filePath, new UnitFileState.Loaded(loadedDuplicate.LastModified));
                    // Load the duplicate.
                    newProjectUnits = newProjectUnits.SetItem(unit.Id, unit);
                    newProjectUnitPaths = newProjectUnitPaths.SetItem(unit.Id, filePath);
                    // When the deleted file held this id, unloadedPath equals unitFilePath, which
                    // was already removed above, so this Remove changes nothing in that case.
                    if (ProjectUnitPaths.TryGetValue(unit.Id, out var unloadedPath))
                    {
                        newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(unloadedPath);
                    }
                    newProjectUnitIdsByPath = newProjectUnitIdsByPath.SetItem(filePath, unit.Id);
                }
            }
        }

        return modified ? this with
        {
            ProjectUnits = newProjectUnits,
            ProjectUnitPaths = newProjectUnitPaths,
            ProjectUnitIdsByPath = newProjectUnitIdsByPath,
            ProjectUnitFileStates = newProjectUnitFileStates,
            UnitDocumentStates = newUnitDocumentStates
        } : this;
    }

    /// <summary>
    /// Single-file version of OnDirectoryRenamed. It re-keys the unit's path entries, document
    /// state and file state from oldUnitFilePath to newUnitFilePath, and it leaves the project's
    /// own FilePath unchanged.
    /// </summary>
    public Project OnUnitFileRenamed(FileSystemPath newUnitFilePath, FileSystemPath oldUnitFilePath)
    {
        bool modified = false;

        var newProjectUnitPaths = ProjectUnitPaths;
        var newProjectUnitIdsByPath = ProjectUnitIdsByPath;
        var newUnitDocumentStates = UnitDocumentStates;

        // Fix up unit lookup paths
        if (newProjectUnitIdsByPath.TryGetValue(oldUnitFilePath, out var unitId))
        {
            modified = true;
            newProjectUnitPaths = newProjectUnitPaths.SetItem(unitId, newUnitFilePath);
            newProjectUnitIdsByPath = newProjectUnitIdsByPath.Remove(oldUnitFilePath).SetItem(newUnitFilePath, unitId);

            if (newUnitDocumentStates.TryGetValue(unitId, out var documentState))
            {
                newUnitDocumentStates = newUnitDocumentStates.SetItem(unitId, documentState with { UnitFilePath = newUnitFilePath });
            }
        }

        var newProjectUnitFileStates = ProjectUnitFileStates;
        if (newProjectUnitFileStates.TryGetValue(oldUnitFilePath, out var fileState))
        {
            modified = true;

            var newFileState = fileState;
            // As with directory renames, a pending load keyed by the old path can no longer
            // complete, so it is turned into a retryable LoadError.
            if (newFileState is UnitFileState.Loading)
            {
                newFileState = new UnitFileState.LoadError("Loading aborted, try again");
            }

            newProjectUnitFileStates = newProjectUnitFileStates
                .Remove(oldUnitFilePath)
                .SetItem(newUnitFilePath, newFileState);
        }

        return modified? this with
        {
            ProjectUnitPaths = newProjectUnitPaths,
            ProjectUnitIdsByPath = newProjectUnitIdsByPath,
            ProjectUnitFileStates = newProjectUnitFileStates,
            UnitDocumentStates = newUnitDocumentStates
        } : this;
    }

    /// <summary>
    /// Begins a link run by setting IsLinking and clearing NeedsLinking. A second call while a run
    /// is active changes nothing, so at most one run is tracked at a time.
    /// </summary>
    public Project StartLinkingProject()
    {
        if (IsLinking)
        {
            return this;
        }

        return this with
        {
            IsLinking = true,
            NeedsLinking = false
        };
    }

    /// <summary>
    /// Ends a link run by storing the new LinkResults and clearing IsLinking. It fills
    /// LinkedNodePath for each document state that has none yet by resolving the unit id and
    /// RelativeNodePath against the results. Paths already set are kept, and states with no match
    /// stay empty.
    /// </summary>
    public Project OnLinkingSucceeded(LinkResults linkResults)
    {
        if (!IsLinking)
        {
            return this;
        }

        var newUnitDocumentStates = UnitDocumentStates;
        // Populate entry point node ids
        foreach (var documentState in newUnitDocumentStates.Values.Where(d => !d.LinkedNodePath.HasValue))
        {
            var linkedNodePath = linkResults.FindLinkedNodePath(documentState.Unit.Id, documentState.RelativeNodePath);
            if (linkedNodePath.HasValue)
            {
                newUnitDocumentStates = newUnitDocumentStates.SetItem(
                    documentState.Unit.Id,
                    documentState with
                    {
                        LinkedNodePath = linkedNodePath
                    });
            }
        }

        return this with
        {
            IsLinking = false,
            LinkResults = linkResults,
            UnitDocumentStates = newUnitDocumentStates,
        };
    }

    /// <summary>
    /// Clears IsLinking and keeps the previous LinkResults. The exception is not stored, and
    /// NeedsLinking stays false because StartLinkingProject already cleared it.
    /// </summary>
    public Project OnLinkingFailed(Exception exception)
    {
        if (!IsLinking)
        {
            return this;
        }

        return this with
        {
            IsLinking = false
        };
    }

    /// <summary>
    /// For an id with a project path, it returns the open document's in-memory unit so unsaved
    /// edits are visible, and otherwise the saved unit. Other ids go straight to the saved lookup.
    /// For example, with X open and edited, FindUnit(X) returns the edited unit while
    /// FindSavedUnit(X) returns the last loaded or saved one.
    /// </summary>
    public Unit? FindUnit(UnitId unitId)
    {
        if (ProjectUnitPaths.ContainsKey(unitId))
        {
            return UnitDocumentStates.GetValueOrDefault(unitId)?.Unit ?? FindSavedUnit(unitId);
        }
        else
        {
            return FindSavedUnit(unitId);
        }
    }

    /// <summary>
    /// Project units take precedence over library units with the same id; the result is null when
    /// neither map has the id.
    /// </summary>
    public Unit? FindSavedUnit(UnitId unitId) =>
        ProjectUnits.GetValueOrDefault(unitId) ??
        LibraryUnits.GetValueOrDefault(unitId);

    /// <summary>
    /// A LoadedDuplicate carries its own Unit and is not in ProjectUnits, so it is checked first.
    /// Otherwise the path is resolved to an id and passed to FindUnit, which may return the
    /// document's edited version.
    /// </summary>
    public Unit? FindProjectUnit(FileSystemPath path)
    {
        // Attempt to find duplicate first, since it is not stored as a unit.
        if (ProjectUnitFileStates.TryGetValue(path, out var fileStatus) &&
            fileStatus is UnitFileState.LoadedDuplicate loadedDuplicate)
        {
            var (lastModified, duplicateUnit) = loadedDuplicate;
            return duplicateUnit;
        }

        // Find the unit.
        if (!ProjectUnitIdsByPath.TryGetValue(path, out var unitId))
        {
            return null;
        }

        return FindUnit(unitId);
    }

    public FileSystemPath? FindUnitPath(UnitId unitId) =>
        ProjectUnitPaths.TryGetValue(unitId, out var unitPath) ? unitPath : null;

    /// <summary>
    /// Falls back in order: the unit's own DisplayName, then the unit file name without its
    /// extension, then "Unit". A path is found only for project units. "Unresolved Unit" is
    /// returned when no unit is found at all.
    /// </summary>
    public string GetUnitDisplayName(UnitId unitId)
    {
        var unit = FindUnit(unitId);
        if (unit is null)
        {
            return "Unresolved Unit";
        }

        return unit.Info.DisplayName ?? FindUnitPath(unitId)?.NameWithoutExtension ?? "Unit";
    }

    /// <summary>
    /// Joins the text of the documentation's TextBlock items, skipping any block whose text is
    /// exactly a newline, and drops every other hypertext item. The result is null when there is no
    /// unit, no documentation or no remaining text. The cast cannot fail because the filter passes
    /// only TextBlock items.
    /// </summary>
    public string? GetUnitDescription(UnitId unitId)
    {
        var result = FindUnit(unitId)?.Info.Documentation?.Items
            .Where(t => t is HyperText.TextBlock { Text: not "\n" })
            .Select(t => ((HyperText.TextBlock)t).Text)
            .ToList();
        return result?.Any() == true ? string.Join("", result) : null;
    }

    /// <summary>
    /// True as soon as any unit file's state is LoadError, including loads that were aborted by a
    /// rename.
    /// </summary>
    public bool HasLoadErrors() =>
        ProjectUnitFileStates.Values.OfType<UnitFileState.LoadError>().Any();

    /// <summary>
    /// This and the path-based predicates below map the path to an id first. A path with no id
    /// mapping, such as a duplicate's, makes them return false.
    /// </summary>
    public bool IsUnitEntryPoint(FileSystemPath userUnitPath)
    {
        if (ProjectUnitIdsByPath.TryGetValue(userUnitPath, out var unitId))
        {
            return LinkResults?.IsEntryPoint(unitId) == true;
        }

        return false;
    }

    public bool IsUnitUnused(FileSystemPath userUnitPath)
    {
        if (ProjectUnitIdsByPath.TryGetValue(userUnitPath, out var unitId))
        {
            return LinkResults?.IsUnused(unitId) == true;
        }

        return false;
    }

    public bool DoesUnitHaveErrors(FileSystemPath userUnitPath)
    {
        if (ProjectUnitIdsByPath.TryGetValue(userUnitPath, out var unitId))
        {
            return LinkResults?.HasValidationErrors(unitId) == true;
        }

        return false;
    }

    public bool CanStartUnit(FileSystemPath userUnitPath)
    {
        if (ProjectUnitIdsByPath.TryGetValue(userUnitPath, out var unitId))
        {
            // Requires an entry point. The `!= true` treats an unknown validation result as no
            // errors, but a null LinkResults still fails the first test, so the unit cannot be
            // started then.
            return (LinkResults?.IsEntryPoint(unitId) == true && LinkResults?.HasValidationErrors(unitId) != true);
        }

        return false;
    }

    public bool IsUnitModified(FileSystemPath userUnitPath)
    {
        if (ProjectUnitIdsByPath.TryGetValue(userUnitPath, out var unitId))
        {
            return UnitDocumentStates.GetValueOrDefault(unitId)?.IsModified == true;
        }

        return false;
    }

    /// <summary>
    /// Checked through the file state rather than ProjectUnitIdsByPath, because a duplicate never
    /// gets an id mapping at its own path.
    /// </summary>
    public bool DoesUnitHaveDuplicateId(FileSystemPath userUnitPath)
    {
        if (ProjectUnitFileStates.TryGetValue(userUnitPath, out var fileState))
        {
            return fileState is UnitFileState.LoadedDuplicate;
        }

        return false;
    }

    /// <summary>
    /// Asks the unit libraries in list order and returns the first fragment resolved, so earlier
    /// libraries win on conflicts; null if none resolves it.
    /// </summary>
    public CodeFragment? GetCodeFragment(CodeFragmentRef codeFragmentRef)
    {
        foreach (var library in UnitLibraries)
        {
            var codeFragment = library.ResolveCodeFragment(codeFragmentRef);
            if (codeFragment is not null)
            {
                return codeFragment;
            }
        }

        return null;
    }

    /// <summary>
    /// Same first-match-in-order lookup as GetCodeFragment, applied to resource URIs.
    /// </summary>
    public string? FindResourceUri(UnitResourceRef unitResourceRef)
    {
        foreach (var library in UnitLibraries)
        {
            var resourceUri = library.ResolveResourceUri(unitResourceRef);
            if (resourceUri is not null)
            {
                return resourceUri;
            }
        }

        return null;
    }

    /// <summary>
    /// Records a saved unit under its id and path, and always returns a new instance. LastModified
    /// is refreshed only for Loaded and LoadedDuplicate states. Any other file state, or a missing
    /// one, is left as it is.
    /// </summary>
    public Project OnProjectUnitSaved(FileSystemPath unitFilePath, Unit unit, DateTime lastModified)
    {
        var fileStateDict = ProjectUnitFileStates;
        if (fileStateDict.TryGetValue(unitFilePath, out var source))
        {
            switch (source)
            {
                case UnitFileState.Loaded l:
                    fileStateDict = fileStateDict.SetItem(unitFilePath, l with { LastModified = lastModified });
                    break;
                case UnitFileState.LoadedDuplicate d:
                    fileStateDict = fileStateDict.SetItem(unitFilePath, d with { LastModified = lastModified });
                    break;
            }
        }

        return this with
        {
            ProjectUnits = ProjectUnits.SetItem(unit.Id, unit),
            ProjectUnitPaths = ProjectUnitPaths.SetItem(unit.Id, unitFilePath),
            ProjectUnitIdsByPath = ProjectUnitIdsByPath.SetItem(unitFilePath, unit.Id),
            ProjectUnitFileStates = fileStateDict
        };
    }

    /// <summary>
    /// Adds or replaces the code generation parameters for one unit inside ProjectDefinition,
    /// copying both records, and always returns a new instance.
    /// </summary>
    public Project SetCodeGenerationParams(UnitId unitId, CodeGenerationParams codeGenerationDialogState)
    {
        return this with
        {
            ProjectDefinition = this.ProjectDefinition with
            {
                CodeGenerationParams = this.ProjectDefinition.CodeGenerationParams.SetItem(unitId, codeGenerationDialogState)
            }
        };
    }


    /// <summary>
    /// Returns every property in constructor order, so positional deconstruction matches the
    /// constructor's parameters.
    /// </summary>
    public void Deconstruct(out ProjectId Id, out FileSystemPath FilePath, out ProjectDefinition ProjectDefinition, out NodeLibrary NodeLibrary, out System.Collections.Immutable.IImmutableList<UnitLibrary> UnitLibraries, out System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> LibraryUnits, out System.Collections.Immutable.IImmutableDictionary<UnitId, Unit> ProjectUnits, out System.Collections.Immutable.IImmutableDictionary<UnitId, FileSystemPath> ProjectUnitPaths, out System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitId> ProjectUnitIdsByPath, out System.Collections.Immutable.IImmutableDictionary<FileSystemPath, UnitFileState> ProjectUnitFileStates, out System.Collections.Immutable.IImmutableDictionary<UnitId, CompoundUnitDocumentState> UnitDocumentStates, out LinkResults LinkResults, out bool NeedsLinking, out bool IsLinking, out bool OverwriteAllFiles)
    {
        Id = this.Id;
        FilePath = this.FilePath;
        ProjectDefinition = this.ProjectDefinition;
        NodeLibrary = this.NodeLibrary;
        UnitLibraries = this.UnitLibraries;
        LibraryUnits = this.LibraryUnits;
        ProjectUnits = this.ProjectUnits;
        ProjectUnitPaths = this.ProjectUnitPaths;
        ProjectUnitIdsByPath = this.ProjectUnitIdsByPath;
        ProjectUnitFileStates = this.ProjectUnitFileStates;
        UnitDocumentStates = this.UnitDocumentStates;
        LinkResults = this.LinkResults;
        NeedsLinking = this.NeedsLinking;
        IsLinking = this.IsLinking;
        OverwriteAllFiles = this.OverwriteAllFiles;
    }
}
