/*
 * Presents an assembly's embedded manifest resources as a read-only file tree. At construction,
 * each resource name is turned once into a slash-separated path, and a map from path back to
 * resource name is kept. Directory checks, enumeration and the nested accessor all answer from
 * that map. Only opening a file goes back to the assembly, for the resource stream. Directories
 * exist only as prefixes of resource paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Brirotra;

namespace Drarelix.Viper.Infrastructure.FileSystem
{
    public class AssemblyFileSystem : IReadOnlyFileSystem
    {
        private readonly Assembly _assembly;
        private readonly string _assemblyName;
        /// <summary>
        /// Built once in the constructor; ToImmutableDictionary throws if two resource names turn
        /// into the same path.
        /// </summary>
        private readonly System.Collections.Immutable.ImmutableDictionary<FileSystemPath, string> _paths;

        public AssemblyFileSystem(Assembly assembly, string assemblyName)
        {
            _assembly = assembly;
            _assemblyName = assemblyName;
            // _assemblyName must be assigned first, because GetPath reads it for every resource
            // name.
            _paths = assembly.GetManifestResourceNames().ToImmutableDictionary(GetPath, n => n);
        }

        public bool IsDirectory(FileSystemPath path)
        {
            // A path is a directory when it is not itself a resource but at least one resource
            // path lies beneath it.
            return !_paths.ContainsKey(path) && _paths.Keys.Any(p => p.IsChildOf(path));
        }

        public DateTime? GetLastModifiedTimestamp(FileSystemPath path)
        {
            return null;
        }

        public IReadOnlyFileAccessor AccessFile(FileSystemPath filePath)
        {
            return new FileAccessor(this, filePath);
        }

        public IEnumerable<FileSystemPath> EnumerateFilePaths(FileSystemPath directoryPath, bool recurse, params string[] searchPatterns)
        {
            if (!recurse)
            {
                // A pattern may match the whole path or just the file name, case-insensitively;
                // with no patterns, nothing is returned.
                return _paths.Keys.Where(p => p.ParentPath == directoryPath && searchPatterns.Any(s => p.Path.Like(s) || System.IO.Path.GetFileName(p.Path).Like(s)));
            }

            return _paths.Keys.Where(p => p.IsChildOf(directoryPath) && searchPatterns.Any(s => p.Path.Like(s) || System.IO.Path.GetFileName(p.Path).Like(s)));
        }

        private FileSystemPath GetPath(string resourceName)
        {
            var prefix = _assemblyName + ".";

            string[] extensions = ["c", "h", "py", "frag", "imunit", "csv", "txt", "npz", "npy", "bin", "h5", "png", "txt"];

            // Drops as many leading characters as the assembly name plus its dot, then turns every
            // remaining dot into a slash: with assembly name "Asm", "Asm.data.notes.txt" gives
            // "/data/notes/txt".
            var path = "/" + resourceName.Substring(prefix.Length).Replace('.', '/');

            foreach (string t in extensions)
            {
                // Turns a trailing listed extension back into a dot, so "/data/notes/txt" becomes
                // "/data/notes.txt"; a name whose last part is not listed keeps only slashes.
                ReplaceExtension(ref path, "/" + t, "." + t);
            }

            return new FileSystemPath(path);
        }

        internal static void ReplaceExtension(ref string str, string match, string replace)
        {
            if (str.EndsWith(match))
            {
                str = str.Remove(str.Length - match.Length) + replace;
            }
        }

        private class FileAccessor : IReadOnlyFileAccessor
        {
            private readonly AssemblyFileSystem _fileSystem;

            public FileAccessor(AssemblyFileSystem fileSystem, FileSystemPath path)
            {
                _fileSystem = fileSystem;
                Path = path;
            }

            public bool Exists => _fileSystem._paths.ContainsKey(Path);

            public FileSystemPath Path { get; }

            public IReadOnlyFileSystem MountAsAssembly()
            {
                throw new NotSupportedException();
            }

            public Stream OpenForRead()
            {
                if (!_fileSystem._paths.TryGetValue(Path.Normalize(), out var name))
                {
                    throw new FileNotFoundException();
                }

                return _fileSystem._assembly.GetManifestResourceStream(name);
            }
        }
    }
}
