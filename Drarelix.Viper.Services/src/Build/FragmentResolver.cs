/*
 * Resolves a fragment reference, made of a unit id plus "file:name", to a parsed code fragment.
 * The file path is taken relative to the folder of the calling unit. Units of the project itself
 * are read and parsed from the file system on each request, while units from unit libraries are
 * looked up in that library's parsed fragments. Without a unit id, the path is read as given.
 */
using Brirotra;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Drarelix.Viper.Services.Build;

public class FragmentResolver : IFragmentResolver
{
	private IReadOnlyFileSystem _fileSystem;
	private Project _project;

	public FragmentResolver(IReadOnlyFileSystem fileSystem, Project project)
	{
		_fileSystem = fileSystem;
		_project = project;
	}

	public async Task<IFragment> ResolveFragmentAsync(UnresolvedFragment unresolved)
	{
		// Compute path to code file.

		string[] tokens = unresolved.Key.TrimStart('/').Split(':');
		var path = new FileSystemPath(tokens[0]);
		string name = tokens[1];

		// When several fragments in the file share the name, the first one wins.
		var fragment = (await GetFileFragmentsAsync(unresolved.UnitId == null ? null : new UnitId(unresolved.UnitId), path))
			.FirstOrDefault(f => f.Name == name);

		if (fragment is not null)
		{
			return fragment;
		}
		else
		{
			throw new Exception("Fragment was not found!");
		}
	}

	private async Task<IImmutableList<CodeFragment>> LoadCodeFragmentsAsync(FileSystemPath codeFilePath)
	{
		await using var codeStream = _fileSystem.AccessFile(codeFilePath).OpenForRead();
		using var reader = new StreamReader(codeStream, Encoding.UTF8);
		var sourceCode = await reader.ReadToEndAsync();
		var fragments = FragmentParser.ParsePragmaFragments(codeFilePath.Path, sourceCode, null).ToImmutableArray();
		return fragments;
	}

	private Task<IImmutableList<CodeFragment>> GetFileFragmentsAsync(UnitId? relativeToUnitId, FileSystemPath path)
	{
		if (relativeToUnitId is { } unitId)
		{
			if (_project.ProjectUnitPaths.TryGetValue(unitId, out var callerPath))
			{
				var pathInLibrary = callerPath.ParentPath!.Value.CombineWith(path).Normalize();
				return LoadCodeFragmentsAsync(pathInLibrary);
			}

			// If a library holds the unit but its fragment set lacks the path, the search goes on
			// to later libraries. If none match, the method throws.
			foreach (var unitLibrary in _project.UnitLibraries)
			{
				if (unitLibrary.UnitPaths.TryGetValue(unitId, out callerPath))
				{
					var pathInLibrary = callerPath.ParentPath!.Value.CombineWith(path).Normalize();
					if (unitLibrary.CodeFragments.TryGetValue(pathInLibrary, out var fragments))
					{
						return Task.FromResult(fragments);
					}
				}
			}
		}
		else
		{
			return LoadCodeFragmentsAsync(path);
		}

		throw new DrarelixException($"{relativeToUnitId} {path}");
	}
}
