/*
 * Reads text or bytes embedded in an assembly and maps between file-style paths and manifest
 * resource names. A resource name is the assembly name followed by the path with slashes turned
 * into dots. The reverse mapping turns every dot back into a slash, then restores the dot before
 * known file extensions.
 */
using System.Reflection;
using System.Text;

namespace Drarelix.Viper.Utils;

public static class AssemblyResourceReader
{
    public static string ReadResourceString(Assembly assembly, string resourceName)
    {
        // A missing resource gives a null stream, which is reported as FileNotFoundException
        // before any reading starts.
        using (var stream = assembly.GetManifestResourceStream(resourceName)) {
            if (stream == null) {
                throw new FileNotFoundException();
            }

            using StreamReader reader = new(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }

    public static byte[] ReadResourceBinary(Assembly assembly, string resourceName)
    {
        using (var stream = assembly.GetManifestResourceStream(resourceName)) {
            if (stream == null) {
                throw new FileNotFoundException();
            }

            // The buffer is sized from the stream length and filled by a single Read call.
            var content = new byte[stream.Length];
            stream.Read(content, 0, content.Length);
            return content;
        }
    }
    public static string ReadResourceFile(Assembly assembly, string path)
    {
        return ReadResourceString(assembly, ConvertFilePathToResourcePath(assembly, path));
    }

    /// <summary>
    /// With assembly "X", the path " shaders/a.frag " becomes "X.shaders.a.frag"; leading or
    /// trailing dots left after replacing slashes are removed.
    /// </summary>
    public static string ConvertFilePathToResourcePath(string assemblyName, string path)
    {
        return assemblyName + "." + path.Trim().Replace("/", ".").Trim('.');
    }

    public static string ConvertFilePathToResourcePath(Assembly assembly, string path)
    {
        return ConvertFilePathToResourcePath(assembly.GetName().Name, path);
    }

    /// <summary>
    /// Returns null when the name does not start with the assembly prefix. For example,
    /// "X.shaders.a.frag" becomes "/shaders/a/frag", and the ".frag" entry then turns it into
    /// "/shaders/a.frag". Dots that were part of folder or file names cannot be told apart, so they
    /// also become slashes.
    /// </summary>
    public static string? ConvertResourcePathToFilePath(string assemblyName, string resourceName)
    {
        string prefix = assemblyName + ".";
        var s = new[] { ".c", ".h", ".py", ".frag", ".imunit", ".csv", ".txt", ".npz", ".npy", ".bin", ".h5", ".png", ".txt" };

        if (!resourceName.StartsWith(prefix)) {
            return null;
        }

        var file = "/" + resourceName.Substring(prefix.Length).Replace('.', '/');
        foreach (var t in s) {
            var type = t.Trim(new char[] { '.', ' ' });
            ReplaceEnding(ref file, "/" + type, "." + type);
        }

        return file;
    }

    public static string ConvertResourcePathToFilePath(Assembly assembly, string resourceName)
    {
        return ConvertResourcePathToFilePath(assembly.GetName().Name, resourceName);
    }

    /// <summary>
    /// Only the end of the string is replaced; a match elsewhere in the string is left alone.
    /// </summary>
    internal static void ReplaceEnding(ref string str, string match, string replace)
    {
        if (str.EndsWith(match)) {
            str = str[..^match.Length] + replace;
        }
    }
}
