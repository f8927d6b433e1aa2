using System.Collections.Immutable;
using System.Linq;
using Brirotra;

namespace Drarelix.Viper.Model;

/// <summary>
///     Definitions of multiple units within a single document.
/// </summary>
/// <param name="LibraryPath">The file path for this librtary file.</param>
/// <param name="IsBuiltIn">True if this library is built into the application.</param>
/// <param name="Units">Indexed by unit id</param>
/// <param name="UnitPaths">Paths to individual unit files. Indexes by unit id</param>
/// <param name="CodeFragments">Code fragments indexed by their normalized file path.</param>
public record UnitLibrary(
    FileSystemPath LibraryPath,
    bool IsBuiltIn,
    IImmutableDictionary<UnitId, Unit> Units,
    IImmutableDictionary<UnitId, FileSystemPath> UnitPaths,
    IImmutableDictionary<FileSystemPath, IImmutableList<Fragments.CodeFragment>> CodeFragments
)
{
    /// <summary>
    ///     Resolve code fragment from a reference.
    /// </summary>
    /// <param name="codeFragmentRef">The code fragment reference.</param>
    /// <returns>Either a code fragment or null when unsuccessful.</returns>
    public Fragments.CodeFragment ResolveCodeFragment(CodeFragmentRef codeFragmentRef)
    {
        if (codeFragmentRef.UnitId is UnitId id)
        {
            if (UnitPaths.TryGetValue(id, out var unitPath) && unitPath.ParentPath is FileSystemPath parentPath)
            {
                // Fragment keys are normalized paths, so the combined path must be normalized too
                // or the lookup misses.
                var normalizedCodePath = parentPath.CombineWith(codeFragmentRef.Path).Normalize();
                if (CodeFragments.TryGetValue(normalizedCodePath, out var fragments))
                {
                    // When several fragments in the file share the name, the first one wins; no
                    // match yields null.
                    return fragments.FirstOrDefault(fragment => fragment.Name == codeFragmentRef.Name);
                }
            }
        }

        return null;
    }

    /// <summary>
    ///     Resolve a resource uri from a reference.
    /// </summary>
    public string ResolveResourceUri(UnitResourceRef resourceRef)
    {
        // Unknown units, or unit paths without a parent folder, resolve to null.
        if(UnitPaths.TryGetValue(resourceRef.UnitId, out var unitPath)
            && unitPath.ParentPath is FileSystemPath parentPath)
        {
            // The resource path is relative to the unit file's folder, so it is combined with that
            // folder and normalized before use.
            var normalizedResourcePath = parentPath.CombineWith(resourceRef.Path)
                .Normalize();

            var projectName = LibraryPath.NameWithoutExtension;

            return $"pack://application:,,,/{projectName};component{normalizedResourcePath}";
        }

        return null;
    }
}
