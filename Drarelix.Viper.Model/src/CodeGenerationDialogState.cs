/*
 * Holds the code generation dialog as an immutable record that pairs the project context and
 * candidate nodes with the editable CodeGenerationParams in State. Each setter returns a copy
 * built with `with`, so callers must keep the returned instance. The directory setters keep the
 * absolute OutputDirectory and State.RelativeOutputDirectory consistent, both resolved against the
 * project file's parent folder. The static validators return lazily yielded error messages, and an
 * empty sequence means the value is accepted.
 */
namespace Drarelix.Viper.Model;

using Brirotra;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System;

public sealed record CodeGenerationDialogState(
	Project Project,
	LinkContext LinkContext,
	Unit.Compound Unit,
	IImmutableList<NodeId> AvailableInputCandidateNodeIds,
	IImmutableList<CodeGenerationOutputCandidateNode> AvailableOutputCandidateNodes,
	IImmutableList<NodeId> NodesWithTimeDomainSynchronization,
	FileSystemPath OutputDirectory,
	CodeGenerationArchitecture Architecture,
	CodeGenerationParams State
)
{
	/// <summary>
	/// True only when both node ids are set and the chosen output id matches a candidate marked
	/// Available; a matching candidate with Available false still gives false.
	/// </summary>
	public bool CanGenerate =>
		State.InputNodeId.HasValue
		&&
		State.OutputNodeId.HasValue
		&&
		AvailableOutputCandidateNodes.Any(x => x.OutputNodeId == State.OutputNodeId && x.Available)
		;

	/// <summary>
	/// The null-conditional keeps a null name from throwing; "a b" yields only the space error,
	/// while " " yields both messages.
	/// </summary>
	public static IEnumerable<string> GetOutputFileNameErrors(string? outputFileName)
	{
		if (String.IsNullOrWhiteSpace(outputFileName))
		{
			yield return "Output file name cannot be empty.";
		}
		if (outputFileName?.Contains(' ') == true)
		{
			yield return "Output file name cannot contain space.";
		}
	}

	/// <summary>
	/// Checks are independent, so "" yields the empty and underscore errors, while "imai" yields
	/// the uppercase and underscore errors.
	/// </summary>
	public static IEnumerable<string> GetCPrefixErrors(string cPrefix)
	{
		if (String.IsNullOrWhiteSpace(cPrefix))
		{
			yield return "C Prefix can't be empty";
		}
		if (cPrefix.ToUpper() != cPrefix)
		{
			yield return "C Prefix must be UPPERCASE";
		}
		if (!cPrefix.EndsWith('_'))
		{
			yield return "C Prefix must end with _";
		}
	}

	/// <summary>
	/// The absolute path is derived by combining the relative one with the project file's parent
	/// folder.
	/// </summary>
	public CodeGenerationDialogState SetRelativeOutputDirectory(string relativeOutputDirectory) =>
		this with
		{
			State = State with
			{
				RelativeOutputDirectory = relativeOutputDirectory,
			},
			OutputDirectory = Project.FilePath.ParentPath.Value.CombineWith(relativeOutputDirectory),
		};
	
	/// <summary>
	/// This is the inverse of SetRelativeOutputDirectory, storing the given path relative to the
	/// project file's parent folder.
	/// </summary>
	public CodeGenerationDialogState SetOutputDirectory(FileSystemPath outputDirectory) =>
		this with
		{
			State = State with
			{
				RelativeOutputDirectory = outputDirectory.RelativeTo(Project.FilePath.ParentPath.Value).Path
			},
			OutputDirectory = outputDirectory,
		};
	
	public CodeGenerationDialogState SetOutputArchitecture(CodeGenerationArchitecture architecture)
	{
		// A PSoC platform already chosen is kept; any other platform falls back to Edge M55, and every
		// non-Pelrebex architecture maps to GenericC99.
		var targetPlatform =
			architecture == CodeGenerationArchitecture.PelrebexPsoc
			? State.TargetPlatform is CodeGenerationTargetPlatform.PelrebexPsoc6
				or CodeGenerationTargetPlatform.PelrebexPsocEdgeM33NNLite
				or CodeGenerationTargetPlatform.PelrebexPsocEdgeM55U55
				? State.TargetPlatform
				: CodeGenerationTargetPlatform.PelrebexPsocEdgeM55U55
			: CodeGenerationTargetPlatform.GenericC99;

		return this with
		{
			State = State with
			{
				TargetPlatform = targetPlatform,
			},
			Architecture = architecture,
		};
	}
}
