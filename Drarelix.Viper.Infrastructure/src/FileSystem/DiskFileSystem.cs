/*
 * Maps the file-system interfaces straight onto the local disk, using each path's text as given.
 * Enumeration merges the results of several wildcard patterns. A file accessor can load a file as
 * an assembly after checking its first bytes, and it then returns an AssemblyFileSystem over that
 * assembly's resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Brirotra;

namespace Drarelix.Viper.Infrastructure.FileSystem
{
    public class DiskFileSystem : IFileSystem
    {
        public bool IsDirectory(FileSystemPath path)
        {
            return Directory.Exists(path.Path);
        }

        public DateTime? GetLastModifiedTimestamp(FileSystemPath path)
        {
            if (!File.Exists(path.Path))
            {
                return null;
            }

            // Local time of the last write; directories and missing files give null, because
            // File.Exists is false for them.
            return File.GetLastWriteTime(path.Path);
        }

        public void EnsureDirectoryExists(FileSystemPath directoryPath)
        {
            Directory.CreateDirectory(directoryPath.Path);
        }

        public void DeleteDirectory(FileSystemPath directoryPath)
        {
            // Not recursive, so a directory that still has entries makes this throw.
            Directory.Delete(directoryPath.Path);
        }

        public IFileAccessor AccessFile(FileSystemPath filePath)
        {
            return new FileAccessor(filePath);
        }

        /// <summary>
        /// Hands back the same writable accessor through the read-only interface.
        /// </summary>
        IReadOnlyFileAccessor IReadOnlyFileSystem.AccessFile(FileSystemPath filePath)
        {
            return AccessFile(filePath);
        }

        public IEnumerable<FileSystemPath> EnumerateFilePaths(FileSystemPath directoryPath, bool recurse, params string[] searchPatterns)
        {
            if (!Directory.Exists(directoryPath.Path))
            {
                return Enumerable.Empty<FileSystemPath>();
            }

            // Hidden, system, temporary, reparse-point, compressed and offline files are left out,
            // and folders that cannot be read are passed over instead of throwing.
            var options = new EnumerationOptions
            {
                AttributesToSkip = FileAttributes.Hidden | FileAttributes.System | FileAttributes.Temporary | FileAttributes.ReparsePoint | FileAttributes.Compressed | FileAttributes.Offline,
                RecurseSubdirectories = recurse,
                IgnoreInaccessible = true,
            };

            // Each pattern runs its own enumeration, so without Distinct a file matching two
            // patterns would come twice; no patterns gives an empty result.
            return searchPatterns.SelectMany(searchPattern => Directory.EnumerateFiles(directoryPath.Path, searchPattern, options)).Distinct().Select(path => new FileSystemPath(path));
        }

        private class FileAccessor : IFileAccessor
        {
            public FileAccessor(FileSystemPath path)
            {
                Path = path;
            }

            public bool Exists => File.Exists(Path.Path);

            public FileSystemPath Path { get; }

            public IReadOnlyFileSystem MountAsAssembly()
            {
                using (var stream = OpenForRead())
                {
                    var buffer = new byte[4];

                    // A read of fewer than four bytes means the file is not taken as an assembly,
                    // so null is returned rather than an exception.
                    if (stream.Read(buffer, 0, 4) != 4)
                    {
                        return null;
                    }

                    // The file must start with "MZ" followed by the bytes 0x90 and 0; any other
                    // start yields null.
                    if (buffer[0] != (byte)'M' || buffer[1] != (byte)'Z' || buffer[2] != 0x90 || buffer[3] != 0)
                    {
                        return null;
                    }
                }

                // The header stream is already closed here; the file name without extension
                // becomes the prefix stripped from every resource name.
                return new AssemblyFileSystem(Assembly.LoadFrom(Path.Path), Path.NameWithoutExtension);
            }

            public Stream OpenForRead()
            {
                return File.OpenRead(Path.Path);
            }

            public Stream OpenForWrite(bool truncate)
            {
                // Creates any missing parent folders, so writing to a new path does not fail.
                Directory.CreateDirectory(Path.ParentPath.Value.Path);

                var stream = File.OpenWrite(Path.Path);

                if (truncate)
                {
                    // File.OpenWrite keeps existing content, so without truncation new bytes
                    // overwrite from the start and any longer old tail stays.
                    stream.SetLength(0);
                }

                return stream;
            }

            public void Delete()
            {
                if (File.Exists(Path.Path))
                {
                    // A missing file is ignored rather than raising.
                    File.Delete(Path.Path);
                }
            }
        }
    }
}
