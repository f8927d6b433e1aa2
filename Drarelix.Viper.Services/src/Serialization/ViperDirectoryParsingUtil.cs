/*
 * Loads every unit file under a directory tree and, when asked, the C, C++ and Python source
 * fragments that go with them. Unit files are parsed deepest first. After each one succeeds, code
 * files under its directory are parsed with that unit's id, and a file already claimed by
 * normalized path is not parsed again. A final pass gives any code file still unclaimed in the
 * tree to the first loaded unit. Failures never abort the scan: each is stored as an exception
 * message keyed by path, next to the successful results.
 */
using System.Collections.Immutable;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Services.Serialization;

public static class ViperDirectoryParsingUtil
{
    public sealed record Result(
        IImmutableDictionary<FileSystemPath, Unit> Units,
        IImmutableDictionary<FileSystemPath, string> UnitFileLoadErrors,
        IImmutableDictionary<FileSystemPath, IImmutableList<CodeFragment>> CodeFragments,
        IImmutableDictionary<FileSystemPath, string> CodeFileLoadErrors);

    public static async Task<Result> ParseDirectoryAsync(IReadOnlyFileSystem fileSystem, FileSystemPath directoryPath, bool loadCodeFragments)
    {
        var units = new Dictionary<FileSystemPath, Unit>();
        var unitFileLoadErrors = new Dictionary<FileSystemPath, string>();
        var codeFragments = new Dictionary<FileSystemPath, IImmutableList<CodeFragment>>();
        var codeFileLoadErrors = new Dictionary<FileSystemPath, string>();
        var unitFilePaths = fileSystem
            .EnumerateFilePaths(directoryPath, recurse: true, searchPatterns: ["*.imunit"])
            .OrderByDescending(p => p.Depth);
        foreach (var unitFilePath in unitFilePaths)
        {
            // A unit file with no parent path is treated as sitting at the empty path, and its
            // code scan starts there.
            var unitDirectoryPath = unitFilePath.ParentPath ?? new FileSystemPath("");
            Unit? unit = null;
            try
            {
                await using var unitStream = fileSystem.AccessFile(unitFilePath).OpenForRead();
                unit = await ImunitXml.ParseUnitAsync(unitStream);
            }
            catch (Exception e)
            {
                // The unit stays null, so the file is skipped below without scanning any code
                // files under it.
                unitFileLoadErrors.Add(unitFilePath, e.Message);
            }

            if (unit == null)
                continue;

            // Units are keyed by the path as enumerated, while code fragments below are keyed by
            // the normalized path.
            units.Add(unitFilePath, unit);
            if (!loadCodeFragments)
                continue;

            var codeFiles = fileSystem.EnumerateFilePaths(unitDirectoryPath, recurse: true, searchPatterns: ["*.h", "*.hh", "*.hpp", "*.c", "*.cc", "*.cpp", "*.py"]);
            foreach (var codeFilePath in codeFiles)
            {
                var normalizedPath = codeFilePath.Normalize();
                // The first unit to reach a file keeps it; with the deepest-first order, that is
                // the deepest unit whose directory contains the file.
                if (codeFragments.ContainsKey(normalizedPath))
                    continue;

                IImmutableList<CodeFragment>? fragments = null;
                try
                {
                    await using var unitStream = fileSystem.AccessFile(codeFilePath).OpenForRead();
                    var relativePath = codeFilePath.RelativeTo(unitDirectoryPath);
                    using var reader = new StreamReader(unitStream, System.Text.Encoding.UTF8);
                    var code = await reader.ReadToEndAsync();
                    // Materializing the fragments inside the try keeps any exception raised while
                    // enumerating them within the catch below.
                    fragments = FragmentParser.ParsePragmaFragments(relativePath.Path, code, unit.Id.Id).ToImmutableArray();
                }
                catch (Exception e)
                {
                    // The indexer, not Add, lets the same failing file overwrite its earlier
                    // message, since the file stays unclaimed and is tried again by later units
                    // and the final pass.
                    codeFileLoadErrors[codeFilePath] = e.Message;
                }

                if (fragments == null)
                    continue;

                codeFragments.Add(normalizedPath, fragments);
            }
        }

        if (loadCodeFragments)
        {
            // Unrelated files are attributed to whichever unit the dictionary yields first; if no
            // unit loaded, the deconstructed values are defaults and the files belong to no unit.
            var (firstUnitPath, firstUnit) = units.FirstOrDefault();
            var unrelatedCodeFiles = fileSystem.EnumerateFilePaths(directoryPath, recurse: true, searchPatterns: ["*.h", "*.hh", "*.hpp", "*.c", "*.cc", "*.cpp", "*.py"]);
            foreach (var codeFilePath in unrelatedCodeFiles)
            {
                if (codeFragments.ContainsKey(codeFilePath.Normalize()))
                    continue;

                IImmutableList<CodeFragment>? fragments = null;
                try
                {
                    await using var unitStream = fileSystem.AccessFile(codeFilePath).OpenForRead();
                    // Paths here are relative to that first unit's directory, not to the file's
                    // own location; with no parent path an empty path stands in, as above.
                    var relativePath = codeFilePath.RelativeTo(firstUnitPath.ParentPath ?? new FileSystemPath(""));
                    using var reader = new StreamReader(unitStream, System.Text.Encoding.UTF8);
                    var code = await reader.ReadToEndAsync();
                    // When no unit loaded, the unit id passed is null.
                    fragments = FragmentParser.ParsePragmaFragments(relativePath.Path, code, firstUnit?.Id.Id).ToImmutableArray();
                }
                catch (Exception e)
                {
                    codeFileLoadErrors[codeFilePath] = e.Message;
                }

                if (fragments == null)
                    continue;

                codeFragments.Add(codeFilePath.Normalize(), fragments);
            }
        }
        
        // Each working map is copied into an immutable dictionary for the caller.
        return new Result(
            units.ToImmutableDictionary(),
            unitFileLoadErrors.ToImmutableDictionary(),
            codeFragments.ToImmutableDictionary(),
            codeFileLoadErrors.ToImmutableDictionary()
        );
    }
}
