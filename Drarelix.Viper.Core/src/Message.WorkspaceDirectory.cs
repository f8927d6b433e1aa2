using Brirotra;

namespace Drarelix.Viper.Core;

/// <summary>
/// A message is a value used to trigger an action in the system
/// </summary>
public abstract partial record Message
{
	/// <summary>
	/// Sets the workspace folder.
	/// </summary>
	public sealed record SetWorkspaceDirectory
		: Message
	{
		public FileSystemPath WorkspaceDirectory { get; init; }

		public
		SetWorkspaceDirectory(
			FileSystemPath WorkspaceDirectory)
			: base(_SetWorkspaceDirectoryTag)
		{
			// The parameter shadows the property, so this. is needed to assign it.
			this.WorkspaceDirectory = WorkspaceDirectory;
		}
	}

	public sealed partial record OnUnitFileRenamed
		: Message
	{
	}
}
