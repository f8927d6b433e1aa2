using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Drarelix.Viper.Model;

/// <summary>Immutable object that represents the ViPER library state, including projects, nodes, etc.</summary>
public sealed record State(FileSystemPath? WorkspaceDirectory, IImmutableDictionary<UnitId, Unit> BuiltInLibraryUnits, IImmutableDictionary<string, UnitLibrary> BuiltInUnitLibraries, NodeLibrary BuiltInNodeLibrary, IImmutableDictionary<FileSystemPath, UnitLibrary> CustomUnitLibraries, IImmutableDictionary<ProjectId, Project> Projects, EntityCollection<DocumentId, Document> Documents, EntityCollection<ToolId, Tool> Tools, DocumentId? ActiveDocumentId, EntityCollection<BackgroundTaskId, BackgroundTask> BackgroundTasks, Hardware Hardware, PropertyGridKey LastSelectedPropertyGridKey, ExecuteRemoteDialogState ExecuteRemoteDialogState, CodeGenerationDialogState CodeGenerationDialogState, NativeUnitWizardDialogState NativeUnitWizardDialogState, UserSettings UserSettings, bool ExperimentalFeaturesEnabled, bool DevelopmentFeaturesEnabled) {

	/// <summary>
	/// The starting state has no workspace, no active document and no items in any collection. The
	/// property-grid key and the three dialog states are null, and both feature flags are off.
	/// </summary>
	public static readonly State InitialState = new(null, ImmutableDictionary<UnitId, Unit>.Empty, ImmutableDictionary<string, UnitLibrary>.Empty, NodeLibrary.Empty, ImmutableDictionary<FileSystemPath, UnitLibrary>.Empty, ImmutableDictionary<ProjectId, Project>.Empty, EntityCollection<DocumentId, Document>.Empty, EntityCollection<ToolId, Tool>.Empty, null, EntityCollection<BackgroundTaskId, BackgroundTask>.Empty, new Hardware(EntityCollection<BoardId, Board>.Empty, EntityCollection<CameraId, Camera>.Empty), null, null, null, null, UserSettings.Default, false, false);

	/// <summary>Finds a project with the specified path.</summary>
	/// <param name="projectFilePath">The project path.</param>
	/// <returns>The project, or null if none found.</returns>
	public Project? FindProject(FileSystemPath projectFilePath) {
		// If several projects share a file path, which one is returned depends on dictionary
		// enumeration order.
		return Projects.Values.FirstOrDefault(p => p.FilePath == projectFilePath);
	}

	/// <summary>Looks for a project <em>file</em> whose <em>parent directory</em> is the specified directory, and returns it.</summary>
	/// <param name="projectDirectory">The directory in which to find projects.</param>
	public Project? FindProjectInDirectory(FileSystemPath projectDirectory) {
		// Only a project file sitting directly in the directory matches, not one in a
		// subdirectory.
		return Projects.Values.FirstOrDefault(p => p.FilePath.ParentPath == projectDirectory);
	}

	/// <summary>Finds a project that contains the specified file or directory.</summary>
	public Project? FindProjectContainingPath(FileSystemPath path) {
		return Projects.Values.FirstOrDefault(p => {
			// Containment is judged against the project's folder, not its file.
			if (p.FilePath.ParentPath is FileSystemPath parentPath) {
				return path.IsChildOf(parentPath);
			} else {
				// A project that has no parent directory is an orphan project, and can never contain any other file/directory.
				return false;
			}
		});
	}

	/// <summary>
	/// Unlike the Find methods, this yields every match. The project file path itself is tested.
	/// Evaluation is deferred, but it reads this state's immutable snapshot.
	/// </summary>
	public IEnumerable<Project> FindProjectsInsideDirectory(FileSystemPath directoryPath) {
		return Projects.Values.Where(p => p.FilePath.IsChildOf(directoryPath));
	}
}
