/*
 * Reads a package description XML file into CodePackage objects. For each Drarelix/Package
 * element, it first collects the Platform children into a dictionary keyed by each platform's id
 * attribute. It then reads the package id attribute and the Name and Description elements, and
 * throws FormatException when any of them is missing. Include and Library entries become paths
 * relative to the XML file's own directory. Compiler and linker options are only trimmed.
 */
using System.Collections.Immutable;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization;

public static class ImpackXml
{
    public static async Task<CodePackage> LoadSingle(string filePath)
    {
        var packages = await Load(filePath);

        // Single throws when the file holds no package or more than one.
        return packages.Single();
    }

    public static async Task<CodePackage[]> Load(string filePath)
    {
        // Making the path absolute first means GetDirectoryName returns the real folder, so a
        // relative argument is resolved against the current working directory.
        filePath = Path.GetFullPath(filePath);

        var directory = Path.GetDirectoryName(filePath);

        using var stream = File.OpenRead(filePath);
        
        var document = await XDocument.LoadAsync(stream, LoadOptions.None, CancellationToken.None);
        
        var packages = new List<CodePackage>();

        // A file with no Drarelix/Package elements gives an empty array, not an error.
        var packageNodes = document.XPathSelectElements("Drarelix/Package");

        foreach (var package in packageNodes)
        {
            var platforms = new Dictionary<string, CodePackagePlatform>();

            foreach (var platform in package.XPathSelectElements("Platform"))
            {
                var includeNodes = platform.XPathSelectElements("Include");
                var include = new List<string>();
                foreach (var node in includeNodes)
                {
                    // For a file at /proj/pkg.xml, the Include text " inc/a " becomes /proj/inc/a.
                    // If the trimmed value is already rooted, Path.Combine returns it unchanged.
                    var path = Path.Combine(directory, node.Value.Trim());

                    include.Add(path);
                }

                var libraryNodes = platform.XPathSelectElements("Library");
                var library = new List<string>();

                foreach (var node in libraryNodes)
                {
                    var path = Path.Combine(directory, node.Value.Trim());

                    library.Add(path);
                }

                var linkerNodes = platform.XPathSelectElements("LinkerOptions");
                var linker = new List<string>();

                foreach (var node in linkerNodes)
                {
                    linker.Add(node.Value.Trim());
                }

                var compilerNodes = platform.XPathSelectElements("CompilerOptions");
                var compiler = new List<string>();

                foreach (var node in compilerNodes)
                {
                    compiler.Add(node.Value.Trim());
                }

                // The id is checked only after all the platform's lists are built, so a platform
                // without an id still fails the whole load.
                var platformIdAttribute = platform.Attribute("id") ?? throw new FormatException("Platform missing attribute id");
                
                var key = platformIdAttribute.Value;

                // Dictionary.Add throws ArgumentException if two platforms in one package share an
                // id. The lists are passed in the order library, include, compiler, linker.
                platforms.Add(key, new CodePackagePlatform(
                    library.ToImmutableArray(), 
                    include.ToImmutableArray(),
                    compiler.ToImmutableArray(),
                    linker.ToImmutableArray()));
            }

            // The package id is checked after its platforms are parsed, so a platform error is
            // reported before a missing package id.
            var idAttribute = package.Attribute("id") ?? throw new FormatException("Package missing attribute id");

            var id = idAttribute.Value;

            var nameAttribute = package.Element("Name") ?? throw new FormatException("Package missing element <Name>");

            var name = nameAttribute.Value;

            var descriptionAttribute = package.Element("Description") ?? throw new FormatException("Package missing element <Description>");

            var description = descriptionAttribute.Value;

            var impack = new CodePackage(id, name, description, platforms);

            packages.Add(impack);
        };

        return packages.ToArray();
    }
}
