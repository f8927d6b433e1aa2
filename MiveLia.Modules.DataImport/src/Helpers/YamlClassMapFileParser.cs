using System.IO;
using System.Linq;
using YamlDotNet.RepresentationModel;

namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// Reads the class names of a YOLO dataset file (data.yaml): "names" as a list (index to name) or
/// as a map (class id to name).
/// </summary>
internal static class YamlClassMapFileParser
{
    /// <summary>
    /// Class id (as text) to class name; null when the file has no "names" entry.
    /// </summary>
    public static Dictionary<string, string>? GetClassMap(string filePath)
    {
        var yaml = new YamlStream();
        using (var reader = File.OpenText(filePath))
        {
            yaml.Load(reader);
        }

        if (yaml.Documents.FirstOrDefault()?.RootNode is not YamlMappingNode root
            || !root.Children.TryGetValue(new YamlScalarNode("names"), out var names))
        {
            return null;
        }

        return names switch
        {
            YamlSequenceNode list => list.Children.Select((x, i) => (Id: i.ToString(), Name: x.ToString())).ToDictionary(x => x.Id, x => x.Name),
            YamlMappingNode map => map.Children.ToDictionary(x => x.Key.ToString(), x => x.Value.ToString()),
            _ => null
        };
    }
}
