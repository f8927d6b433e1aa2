/*
 * Loads unit libraries: each built-in name is turned into a path by the injected resolver
 * delegate, and each custom path is used as given. Every library file is mounted as an assembly
 * file system and parsed from its root. Only an error-free parse is wrapped into an immutable
 * UnitLibrary. Libraries are produced lazily, one per iteration step, so a caller sees earlier
 * libraries before a later one fails.
 */
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Serialization;
using Brirotra;
using System.Collections.Immutable;

namespace Drarelix.Viper.Services;

public class UnitLibraryService : IUnitLibraryService
{
    IReadOnlyFileSystem _fileSystem;
    Func<string, FileSystemPath> _resolveBuiltInLibraryPath;

    public UnitLibraryService(
        IReadOnlyFileSystem fileSystem,
        Func<string, FileSystemPath> resolveBuiltInLibraryPath
    )
    {
        _fileSystem = fileSystem;
        _resolveBuiltInLibraryPath = resolveBuiltInLibraryPath;
    }

    public async IAsyncEnumerable<UnitLibrary> LoadUnitLibrariesAsync(
        IEnumerable<string> builtInLibraryNames, IEnumerable<FileSystemPath> customLibraryPaths)
    {
        foreach (var builtInLibraryName in builtInLibraryNames)
        {
            var libraryPath = _resolveBuiltInLibraryPath(builtInLibraryName);
            // Built-in libraries are always yielded before custom ones, in the order of the given
            // sequences.
            yield return await LoadAssemblyUnitLibraryAsync(libraryPath, isBuiltIn: true);
        }

        foreach (var libraryPath in customLibraryPaths)
        {
            yield return await LoadAssemblyUnitLibraryAsync(libraryPath, isBuiltIn: false);
        }
    }

    async Task<UnitLibrary> LoadAssemblyUnitLibraryAsync(FileSystemPath libraryPath, bool isBuiltIn)
    {
        var fileSystem = _fileSystem.AccessFile(libraryPath).MountAsAssembly();
        // A file that cannot be mounted as an assembly yields null here and ends in the exception
        // below.
        if (fileSystem is not null)
        {
            var result = await ViperDirectoryParsingUtil.ParseDirectoryAsync(
                fileSystem, new FileSystemPath("/"), true);
            // A single unit-file or code-file error rejects the whole library.
            if (!result.UnitFileLoadErrors.Any() && !result.CodeFileLoadErrors.Any())
            {
                // Both maps are keyed by unit Id: one to the unit, one to the path key it was
                // parsed under; two units sharing an Id make ToImmutableDictionary throw an
                // ArgumentException.
                return new UnitLibrary(
                    libraryPath, isBuiltIn,
                    result.Units.Values.ToImmutableDictionary(u => u.Id, u => u),
                    result.Units.ToImmutableDictionary(kvp => kvp.Value.Id, kvp => kvp.Key),
                    result.CodeFragments);
            }
        }
        throw new Exception($"Failed to load unit library {libraryPath.Path}");
    }
}
