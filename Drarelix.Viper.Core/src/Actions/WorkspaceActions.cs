/*
 * Extension methods on ActionContext<State, Command> that turn file-system notifications into
 * state changes and queued commands. Each handler takes the context, threads it through other
 * actions such as DeleteProject or LoadProjectUnitFile, and returns the resulting context. State
 * changes go through WithState, and side effects are queued with WithCommand, mostly as RaiseEvent
 * or LoadProjectDefinitionAsync commands. Most handlers first locate the affected project by path,
 * and if none matches they return the context unchanged.
 */
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Brirotra;
using System;
using System.Linq;

namespace Drarelix.Viper.Core.Actions
{
    // Actions triggered by changes in the file system
    public static class WorkspaceActions
    {
        /// <summary>
        /// Deletes every loaded project and then records the new workspace directory, so no project
        /// from the previous workspace stays in the state.
        /// </summary>
        public static ActionContext<State, Command> SetWorkspaceDirectory(this ActionContext<State, Command> context, FileSystemPath workspaceDirectory)
        {
            foreach (var projectId in context.State.Projects.Keys)
            {
                context = context.DeleteProject(projectId);
            }

            // The state is read again after the deletions so the new directory is set on top of
            // them; using a state captured before the loop would drop those deletions.
            var state = context.State;
            state = state with { WorkspaceDirectory = workspaceDirectory };
            return context.WithState(state);
        }

        public static ActionContext<State, Command> OnDirectoryDeleted(this ActionContext<State, Command> context, FileSystemPath directoryPath)
        {
            // This snapshot is taken before any deletion, so both lookups below search the
            // projects as they were when the directory disappeared.
            var state = context.State;

            // Find all projects within the directory
            foreach (var projectInside in state.FindProjectsInsideDirectory(directoryPath))
            {
                // A project whose file lies under the deleted directory is removed as a whole.
                context = context.DeleteProject(projectInside.Id);
            }

            // Find if a project contains the deleted directory
            var projectContaining = state.FindProjectContainingPath(directoryPath);
            // A project can also enclose the deleted directory; in that case only that
            // subdirectory's contents are removed from the project.
            if (projectContaining != null)
            {
                // Remove the deleted directory from that project
                context = context.DeleteDirectoryWithinProject(projectContaining.Id, directoryPath);
            }

            return context;
        }

        public static ActionContext<State, Command> OnDirectoryRenamed(this ActionContext<State, Command> context, FileSystemPath newDirectoryPath, FileSystemPath oldDirectoryPath)
        {
            // Lookups use the pre-rename snapshot and the old path, because projects are still
            // stored under their old locations.
            var state = context.State;

            // Update paths of all projects within the renamed directory
            foreach (var projectInside in state.FindProjectsInsideDirectory(oldDirectoryPath))
            {
                // The project file's path is moved from the old directory prefix to the new one
                // before the project is moved.
                var newFilePath = projectInside.FilePath.Rebase(oldDirectoryPath, newDirectoryPath);
                context = context.MoveProject(projectInside.Id, oldDirectoryPath, newFilePath);
            }

            // Find if a project contains the renamed directory
            var projectContaining = state.FindProjectContainingPath(oldDirectoryPath);
            // When the renamed directory sits inside a project, the project keeps its identity and
            // only the paths under that directory change.
            if (projectContaining != null)
            {
                // Update the project directory path and all project file paths
                context = context.RenameDirectoryWithinProject(projectContaining.Id, newDirectoryPath, oldDirectoryPath);
            }

            return context;
        }

        public static ActionContext<State, Command> OnProjectFileRenamed(this ActionContext<State, Command> context, FileSystemPath newFilePath, FileSystemPath oldFilePath)
        {
            // Verify the project file was renamed within the same directory
            if (oldFilePath.ParentPath == null || newFilePath.ParentPath != oldFilePath.ParentPath)
            {
                // Renames with no parent directory, or moves into another directory, are ignored
                // here and leave the state unchanged.
                return context;
            }

            var originalDirectoryPath = oldFilePath.ParentPath.Value;

            // If project already existed, remove it.
            var projectWithoutRename = context.State.FindProject(oldFilePath);
            if (projectWithoutRename != null)
            {
                // Any project loaded from the old file name is dropped; the refresh requested
                // below is left to pick up the file under its new name.
                context = context.DeleteProject(projectWithoutRename.Id);
            }

            return context.WithCommand(new Command.RaiseEvent(new Event.RefreshDirectoryRequested(originalDirectoryPath)));
        }

        public static ActionContext<State, Command> OnProjectFileCreated(this ActionContext<State, Command> context, FileSystemPath projectFilePath)
        {
            if (projectFilePath.ParentPath == null)
            {
                // A path without a parent directory has nothing to refresh, so the context is
                // returned unchanged.
                return context;
            }

            var originalDirectoryPath = projectFilePath.ParentPath.Value;
            // Creating a project file changes no state here; the handler only asks for the
            // containing directory to be refreshed.
            return context.WithCommand(new Command.RaiseEvent(new Event.RefreshDirectoryRequested(originalDirectoryPath)));
        }

        public static ActionContext<State, Command> OnProjectFileDeleted(this ActionContext<State, Command> context, FileSystemPath projectFilePath)
        {
            if (projectFilePath.ParentPath == null)
            {
                return context;
            }

            var originalDirectoryPath = projectFilePath.ParentPath.Value;

            // If project already existed, remove it.
            var projectWithoutRename = context.State.FindProject(projectFilePath);
            if (projectWithoutRename != null)
            {
                // The project loaded from the deleted file is removed before the refresh event is
                // queued.
                context = context.DeleteProject(projectWithoutRename.Id);
            }


            return context.WithCommand(new Command.RaiseEvent(new Event.RefreshDirectoryRequested(originalDirectoryPath)));
        }

        public static ActionContext<State, Command> OnProjectFileModified(this ActionContext<State, Command> context, FileSystemPath projectFilePath)
        {
            if (projectFilePath.ParentPath == null)
            {
                return context;
            }

            var originalDirectoryPath = projectFilePath.ParentPath.Value;

            // If project already existed, reload definition.
            var projectWithoutRename = context.State.FindProject(projectFilePath);
            if (projectWithoutRename != null)
            {
                // Only a project already loaded from this file is reloaded; the definition is read
                // asynchronously and its outcome comes back through the two handlers below.
                context = context.WithCommand(new Command.LoadProjectDefinitionAsync(projectWithoutRename.Id, projectFilePath));
            }

            // The refresh event is queued even when no loaded project matched the file.
            return context.WithCommand(new Command.RaiseEvent(new Event.RefreshDirectoryRequested(originalDirectoryPath)));
        }

        public static ActionContext<State, Command> OnLoadProjectDefinitionSucceeded(this ActionContext<State, Command> context, ProjectId projectId, ProjectDefinition projectDefinition)
        {
            // The project may have been removed while its definition was loading; in that case the
            // result is discarded.
            if (!context.State.Projects.TryGetValue(projectId, out var currentProject))
            {
                return context;
            }

            // SequenceEqual is order-sensitive, so reordering the same libraries also counts as a
            // change and takes the full reload path.
            if (projectDefinition.Id != projectId
                || !projectDefinition.BuiltInLibraryNames.SequenceEqual(currentProject.ProjectDefinition.BuiltInLibraryNames)
                || !projectDefinition.CustomLibraryPaths.SequenceEqual(currentProject.ProjectDefinition.CustomLibraryPaths))
            {
                // Delete and create because we need to rebuild the watchers.
                return context.ReloadProject(currentProject.FilePath);
            }

            // When the id and both library lists match, the new definition is applied to the
            // existing project without rebuilding it.
            return context.OnProjectDefinitionLoaded(projectId, projectDefinition);
        }

        public static ActionContext<State, Command> OnLoadProjectDefinitionFailed(this ActionContext<State, Command> context, ProjectId projectId, Exception exception)
        {
            // Only the exception's message is shown; the project keeps its previous definition.
            return context.ShowErrorDialog(exception.Message);
        }

        public static ActionContext<State, Command> OnUnitFileCreated(this ActionContext<State, Command> context, FileSystemPath unitFilePath)
        {
            // Unit files are matched to the project whose directory contains them, so files
            // outside every loaded project are ignored.
            var containingProject = context.State.FindProjectContainingPath(unitFilePath);
            if (containingProject == null)
            {
                // Unit file is not within any of the loaded projects.
                return context;
            }

            // The new unit file is loaded into the project with open set to false.
            return context.LoadProjectUnitFile(containingProject.Id, unitFilePath, open: false);
        }

        public static ActionContext<State, Command> OnUnitFileDeleted(this ActionContext<State, Command> context, FileSystemPath unitFilePath)
        {
            var containingProject = context.State.FindProjectContainingPath(unitFilePath);
            if (containingProject == null)
            {
                // Unit file is not within any of the loaded projects.
                return context;
            }

            // Only the unit file is removed from its project; the project itself stays loaded.
            return context.DeleteUnitFileFromProject(containingProject.Id, unitFilePath);
        }

        public static ActionContext<State, Command> OnUnitFileRenamed(this ActionContext<State, Command> context, FileSystemPath newUnitFilePath, FileSystemPath oldUnitFilePath, bool wasModified)
        {
            var containingProject = context.State.FindProjectContainingPath(oldUnitFilePath);
            if (containingProject == null)
            {
                // Unit file is not within any of the loaded projects.
                return context;
            }
            // When the file was also modified, the rename is applied first so the reload reads
            // contents from the new path; otherwise only the path changes.
            return wasModified
                ? context.RenameUnitFileInProject(containingProject.Id, newUnitFilePath, oldUnitFilePath).LoadProjectUnitFile(containingProject.Id, newUnitFilePath, open: false)
                : context.RenameUnitFileInProject(containingProject.Id, newUnitFilePath, oldUnitFilePath);
        }

        public static ActionContext<State, Command> OnUnitFileModified(this ActionContext<State, Command> context, FileSystemPath unitFilePath)
        {
            var containingProject = context.State.FindProjectContainingPath(unitFilePath);
            if (containingProject == null)
            {
                // Unit file is not within any of the loaded projects.
                return context;
            }

            // A modified unit file is reloaded the same way as a newly created one, again with
            // open set to false.
            return context.LoadProjectUnitFile(containingProject.Id, unitFilePath, open: false);
        }

        internal static ActionContext<State, Command> OpenDocumentFile(this ActionContext<State, Command> context, FileSystemPath filePath, string extensionOverride)
        {
            // Opening a document changes no state; it only raises an event carrying the path and
            // the extension override.
            return context.WithCommand(new Command.RaiseEvent(new Event.OpenDocumentRequested(filePath, extensionOverride)));
        }
    }
}
