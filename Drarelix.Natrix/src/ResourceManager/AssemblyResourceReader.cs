/*
 * Reads embedded manifest resources as UTF-8 text and maps manifest resource names back to
 * slash-separated file paths. To convert a name, the code strips the assembly-name prefix, turns
 * every dot into a slash, and then puts back the dot in front of a known extension at the end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Drarelix.Natrix.ResourceManager
{
    public static class AssemblyResourceReader
    {
        public static string ReadResourceString(this Assembly assembly, string resourceName)
        {
            using Stream stream = assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                // GetManifestResourceStream returns null for an unknown resource name, so a
                // missing resource is reported as FileNotFoundException.
                throw new FileNotFoundException();
            }
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        public static string ConvertResourcePathToFilePath(string assemblyName, string resourceName)
        {
            var assemblyPrefix = assemblyName + ".";
            var extensions = new[] { ".c", ".h", ".py", ".frag", ".imunit", ".csv", ".txt", ".npz", ".npy", ".bin", ".h5", ".png", ".txt" };

            if (!resourceName.StartsWith(assemblyPrefix))
            {
                // Resources whose names lack the assembly prefix map to null, not to a path.
                return null;
            }

            // For example, assembly "Lib" and resource "Lib.kernels.add.c" give "/kernels/add/c",
            // and the ".c" pass below turns that into "/kernels/add.c". Dots inside folder or file
            // names also become slashes.
            var name = "/" + resourceName.Substring(assemblyPrefix.Length).Replace('.', '/');
            foreach (var x in extensions)
            {
                var suffix = x.Trim(new[] { '.', ' ' });
                ReplaceSuffix(ref name, "/" + suffix, "." + suffix);
            }

            return name;
        }

        public static string ConvertResourcePathToFilePath(Assembly assembly, string resourceName)
        {
            return ConvertResourcePathToFilePath(assembly.GetName().Name, resourceName);
        }

        internal static void ReplaceSuffix(ref string str, string match, string replace)
        {
            if (str.EndsWith(match))
            {
                // Only a match at the very end of the string is replaced. Earlier occurrences stay
                // as they are.
                str = str.Remove(str.Length - match.Length) + replace;
            }
        }
    }
}
