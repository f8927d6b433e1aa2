using System;
using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core
{
	public abstract partial record class Message
	{
		public sealed partial record class EnsureProjectIsLoaded : Message;
		/// <summary>
		/// Each case passes a different number to the Message constructor, and no two of the cases
		/// shown share one.
		/// </summary>
		public sealed record class LinkProject(ProjectId ProjectId) : Message(190);
		public sealed record class LinkAllProjects() : Message(189);
		/// <summary>
		/// ProjectId is nullable on both native-unit results, unlike the link messages, whose
		/// ProjectId is non-nullable.
		/// </summary>
		public sealed record class OnCreateNativeUnitSucceeded(ProjectId? ProjectId, FileSystemPath UnitFilePath, Unit Unit, FileSystemPath HeaderFilePath, DateTime LastModified, bool Open) : Message(192);
		public sealed record class OnCreateNativeUnitFailed(ProjectId? ProjectId, Exception Exception) : Message(191);
		public sealed record class OnLinkProjectSucceeded(ProjectId ProjectId, LinkResults LinkResults) : Message(194);
		public sealed record class OnLinkProjectFailed(ProjectId ProjectId, Exception Exception) : Message(193);
		public sealed partial record class OnLoadProjectUnitFailed(ProjectId ProjectId, FileSystemPath UnitFilePath, Exception Exception) : Message(195);
	}
}
