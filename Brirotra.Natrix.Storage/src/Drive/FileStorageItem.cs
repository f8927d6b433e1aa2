/*
 * Immutable snapshot of one file or directory on local disk. It holds the storage path, the
 * absolute local path and the metadata read when it was created.
 */
using System;
using System.IO;

namespace Brirotra.Natrix.Storage.Drive
{
    public class FileStorageItem : IStorageItem
    {
        public string FileSystemPath { get; }

        public FileStorageItem(string name, string path, string fsPath, bool isDirectory, DateTime modified, long size, bool isReadOnly)
        {
            Name = name;
            Path = path;
            Modified = modified;
            Size = size;
            IsDirectory = isDirectory;
            IsReadOnly = isReadOnly;
            FileSystemPath = fsPath;
        }

        public bool IsReadOnly { get; }

        /// <summary>
        /// A new Uri is built on each access from the absolute local path, which gives a file URI.
        /// </summary>
        public Uri Source
        {
            get
            {
                return new Uri(FileSystemPath);
            }
        }

        public string Path { get; }
        public string Name { get; }
        public DateTime Modified { get; }
        public long Size { get; }
        public bool IsDirectory { get; }

        /// <summary>
        /// Returns the storage path, not the local one.
        /// </summary>
        public override string ToString()
        {
            return Path;
        }
    }
}
