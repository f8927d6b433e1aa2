/*
 * Read-only description of a stored file or directory, plus the kinds of copy and move actions.
 */
using System;

namespace Brirotra.Natrix.Storage
{
    public interface IStorageItem
    {
        string Path { get; }
        string Name { get; }
        bool IsDirectory { get; }
        DateTime Modified { get; }
        long Size { get; }
        bool IsReadOnly { get; }
        Uri Source { get; }
    }
    public enum StorageActionType
    {
        CopyFile,
        MoveFile,
        CopyDirectory,
        MoveDirectory
    }
}
