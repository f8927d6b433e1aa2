/*
 * Declares the project-linking and native-unit messages as nested sealed records of Message, each
 * passing its own tag constant to the base constructor. Each outcome comes as a succeeded/failed
 * pair carrying either a result or the Exception.
 */
using System;
using Brirotra;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core
{
	public abstract partial record class Message
	{
		public sealed partial record class EnsureProjectIsLoaded : Message;
		public sealed record class LinkProject(ProjectId ProjectId) : Message(_LinkProjectTag);
		public sealed record class LinkAllProjects() : Message(_LinkAllProjectsTag);
		/// <summary>
		/// ProjectId is nullable here, unlike in the link outcomes, so this message can be built
		/// without a project.
		/// </summary>
		public sealed record class OnCreateNativeUnitSucceeded(ProjectId? ProjectId, FileSystemPath UnitFilePath, Unit Unit, FileSystemPath HeaderFilePath, DateTime LastModified, bool Open) : Message(_OnCreateNativeUnitSucceededTag);
		public sealed record class OnCreateNativeUnitFailed(ProjectId? ProjectId, Exception Exception) : Message(_OnCreateNativeUnitFailedTag);
		/// <summary>
		/// LinkResults holds the outcome for the single ProjectId named.
		/// </summary>
		public sealed record class OnLinkProjectSucceeded(ProjectId ProjectId, LinkResults LinkResults) : Message(_OnLinkProjectSucceededTag);
		public sealed record class OnLinkProjectFailed(ProjectId ProjectId, Exception Exception) : Message(_OnLinkProjectFailedTag);
		public sealed partial record class OnLoadProjectUnitFailed(ProjectId ProjectId, FileSystemPath UnitFilePath, Exception Exception) : Message(_OnLoadProjectUnitFailedTag);
	}
}
