/*
 * Builds the GCC command-line flags an object file needs. It resolves the fragments reachable from
 * the file's calls and functions and collects the code package names of the code fragments among
 * them. Each package is then looked up for the target platform and its flags are merged.
 */
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;

namespace Drarelix.Viper.Utils;

public static class CodePackageHelper
{
    public static string GetGccFlags(ObjectFile cObj, string platform, IFragmentResolver fragments, CodePackageResolver codePackages)
    {
        var packages = FindUsedPackages(cObj, fragments);
        // Duplicate flags shared by several packages are emitted once, joined by single spaces.
        return string.Join(' ', packages.Select(x => codePackages(x))
            .SelectMany(x => {
                // A package without an entry for the requested platform stops the whole build of
                // flags with an exception.
                if (!x.Platforms.TryGetValue(platform, out var pkgPlatform)) {
                    throw new DrarelixException("Unable for resolve platform " + platform + " for package " + x.Name);
                }
                return pkgPlatform.GetGccFlags();
            }).Distinct());
    }

    /// <summary>
    /// Emits libraries, then quoted -I include paths, then linker options, then compiler options,
    /// with backslashes turned into forward slashes in paths; a null option yields an empty string.
    /// </summary>
    public static IEnumerable<string> GetGccFlags(this CodePackagePlatform platform)
    {
        foreach (var lib in platform.Libraries) {
            yield return "'" + lib.Replace('\\', '/') + "'";
        }
        foreach (var include in platform.Includes) {
            var normalized = include.Replace('\\', '/');
            yield return "-I '" + normalized + "'";
        }
        foreach (var flags in platform.LinkerOptions) {
            yield return flags ?? "";
        }
        foreach (var flags in platform.CompilerOptions) {
            yield return flags ?? "";
        }
    }

    public static IEnumerable<string> FindUsedPackages(ObjectFile cObj, IFragmentResolver fragments)
    {
        return DependencyResolver.Resolve(fragments, cObj.Calls, cObj.Functions).OfType<CodeFragment>().SelectMany(x => x.CodePackages).ToHashSet();
    }
}
