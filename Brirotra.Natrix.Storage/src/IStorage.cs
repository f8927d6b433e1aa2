/*
 * Contract for a storage backend using slash-separated storage paths. GetInfoLocal is the
 * exception, since it takes a path on the local file system. Changes are reported through the
 * Changed event.
 */
using System;
using System.Collections.Generic;

namespace Brirotra.Natrix.Storage
{
    public interface IStorage : IDisposable
    {
        IStorageItem[] List(string path, bool recursive = false, string filter = "*");
        IStorageItem GetInfo(string path);
        IStorageItem GetInfoLocal(string localFilePath);
        System.IO.Stream OpenRead(string path);
        System.IO.Stream OpenWrite(string path, bool truncate);
        byte[] Read(string path);
        void Write(string path, byte[] array, int offset, int count);
        void Move(string fromPath, string toPath);
        void Copy(string source, string target);
        void Delete(string path);
        void CreateDirectory(string path);
        event EventHandler<StorageMonitorEventArgs> Changed;
    }
}
