/*
 * Exposes a directory on disk as an IStorage, translating slash-based storage paths to local paths
 * under a fixed root and back, and reporting changes through the event methods it inherits from
 * StorageBase. The Write, OpenWrite, Move, Delete and CreateDirectory operations raise events
 * directly. Two FileSystemWatchers can also be started so that changes made by other processes are
 * reported. Each public operation first validates its path with StoragePath using the
 * _allowOutside flag, then normalizes it, maps it with ToLocalPath and calls System.IO. Open write
 * streams are wrapped in FileStorageStream, which raises Modified events when it is flushed or
 * closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO;
using Brirotra;
using System.Threading;
using Brirotra.Logger;
using Brirotra.Io;

namespace Brirotra.Natrix.Storage.Drive
{
    public class FileStorage : StorageBase, IStorage
    {
        private readonly string _rootDirectory;
        /// <summary>
        /// When true, validation accepts paths that may resolve outside the root, and ToStoragePath
        /// returns relative paths for them instead of null.
        /// </summary>
        private readonly bool _allowOutside;
        /// <summary>
        /// Set only by StartFileWatcher and released in Dispose; they stay null if watching is
        /// never started.
        /// </summary>
        private FileSystemWatcher? _directoryWatcher = null;
        private FileSystemWatcher? _fileWatcher = null;

        public string RootDirectory
        {
            get { return _rootDirectory; }
        }

        /// <summary>
        /// Stores the root as an absolute path so that the prefix and substring logic in
        /// ToStoragePath compares like with like. Throws if the root does not exist. The event
        /// worker is started here, but file system watching needs a separate call to
        /// StartFileWatcher.
        /// </summary>
        public FileStorage(string rootDirectory, bool enableEvents=true, bool allowOutside=false) : base(enableEvents)
        {
            _rootDirectory = Path.GetFullPath(rootDirectory);
            _allowOutside = allowOutside;

            if (Directory.Exists(_rootDirectory) == false)
            {
                throw new DirectoryNotFoundException("Directory " + _rootDirectory + " not found.");
            }

            if (enableEvents)
            {
                StartEventWorker();
            }
        }

        /// <summary>
        /// Uses two watchers so that file notifications (name and last-write filters) and directory
        /// notifications (name filter) go to separate handlers. This lets each handler know whether
        /// the item is a directory without checking the disk. Both watchers cover the whole tree
        /// under the root.
        /// </summary>
        public void StartFileWatcher()
        {
            // This is required for WSL2 file monitoring on windows. WSL2 does not raise a create file event when a new file
            // is created, instead it notifies the user that the file changed when it is completely written to disk.
            _fileWatcher = new FileSystemWatcher(_rootDirectory)
            {
                IncludeSubdirectories = true,
                NotifyFilter =  NotifyFilters.FileName | NotifyFilters.LastWrite
            };
            _fileWatcher.Created += OnFileCreated;
            _fileWatcher.Deleted += OnFileDeleted;
            _fileWatcher.Renamed += OnFileRenamed;
            _fileWatcher.Changed += OnFileChanged;
            _fileWatcher.EnableRaisingEvents = true;

            _directoryWatcher = new FileSystemWatcher(_rootDirectory)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.DirectoryName
            };
            _directoryWatcher.Created += OnDirectoryCreated;
            _directoryWatcher.Deleted += OnDirectoryDeleted;
            _directoryWatcher.Renamed += OnDirectoryRenamed;
            _directoryWatcher.EnableRaisingEvents = true;
        }

        private void OnDirectoryCreated(object sender, FileSystemEventArgs e)
        {
            var directory = new DirectoryInfo(e.FullPath);
            // The directory may already be gone by the time the handler runs. In that case nothing
            // is raised.
            if (!directory.Exists)
            {
                // Hack to skip duplicate events in WSL2.
                return;
            }

            // Directories are always reported with size -1.
            RaiseCreated(true, ToStoragePath(e.FullPath), DateTime.UtcNow, -1);

            // When creating a new directory the watcher fails to notify for files created inside the new folder
            // Fail fast solution: enumerate all files in the directory if the folder is newly created.
            try
            {
                // Each nested directory and file is raised as Created as well, with the real
                // length for files. An IOException, for example a folder removed during
                // enumeration, is written to the console and ends the walk early, so some items
                // may not be reported.
                foreach (var fsInfo in directory.EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
                {
                    if (fsInfo is DirectoryInfo di)
                    {
                        RaiseCreated(true, ToStoragePath(di.FullName), DateTime.UtcNow, -1);
                    }
                    else if (fsInfo is FileInfo fi)
                    {
                        RaiseCreated(false, ToStoragePath(fi.FullName), DateTime.UtcNow, fi.Length);
                    }
                }
            }
            catch (IOException iOE)
            {
                Console.WriteLine(iOE.Message + ": " + iOE.StackTrace);
                return;
            }
        }

        private void OnDirectoryDeleted(object sender, FileSystemEventArgs e)
        {
            RaiseDeleted(true, ToStoragePath(e.FullPath), DateTime.UtcNow);
        }

        private void OnDirectoryRenamed(object sender, RenamedEventArgs e)
        {
            RaiseRenamed(true, ToStoragePath(e.OldFullPath), ToStoragePath(e.FullPath), DateTime.UtcNow);
        }

        /// <summary>
        /// Changed events for paths that no longer exist are dropped. The throttle value passed
        /// here lets the base class coalesce bursts of writes.
        /// </summary>
        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (File.Exists(e.FullPath))
            {
                // We don't know the new file size here
                RaiseModified(false, ToStoragePath(e.FullPath), DateTime.UtcNow, -1, this.EventThrottle);
            }
        }

        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            RaiseRenamed(false, ToStoragePath(e.OldFullPath), ToStoragePath(e.FullPath), DateTime.UtcNow);
        }

        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            RaiseDeleted(false, ToStoragePath(e.FullPath), DateTime.UtcNow);
        }
        private void OnFileCreated(object sender, FileSystemEventArgs e)
        {
            var fi = new FileInfo(e.FullPath);
            // FileInfo.Exists is also false when the path is a directory, so directory entries
            // stop here as well.
            if (!fi.Exists)
            {
                // Hack to skip duplicate events in WSL2.
                return;
            }
            if (fi.Attributes.HasFlag(FileAttributes.Directory))
            {
                // This is a directory, ignore
                return;
            }

            RaiseCreated(false, ToStoragePath(e.FullPath), DateTime.UtcNow, fi.Length);
        }

        /// <summary>
        /// Returns null, rather than throwing, when path validation raises an ArgumentException,
        /// but a valid path whose directory is missing throws DirectoryNotFoundException. Hidden
        /// and System entries are left out. Directories get size 0. Each item keeps both its
        /// storage path and its absolute local path.
        /// </summary>
        public IStorageItem[] List(string path, bool recursive=false, string filter="*")
        {
            try
            {
                StoragePath.ThrowIfPathInvalid(path, _allowOutside);
            }
            catch (ArgumentException ex)
            {
                AppLog.WriteError("FileStorage", "Invalid path: " + ex.Message);
                return null;
            }

            string dirName = ToLocalPath(path);
            DirectoryInfo di = new DirectoryInfo(dirName);
            if (!di.Exists) 
            {
                throw new DirectoryNotFoundException("Directory " + dirName + " not found.");
            }

            return di.GetFileSystemInfos(filter, 
                    recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                    .Where((x) =>
                    {
                        return !x.Attributes.HasFlag(FileAttributes.Hidden) && !x.Attributes.HasFlag(FileAttributes.System);
                    })
                    .Select((x) =>
                    {
                        return new FileStorageItem(x.Name, ToStoragePath(x.FullName), x.FullName, 
                            x is DirectoryInfo,
                            x.LastWriteTimeUtc,
                            (x as FileInfo)?.Length ?? 0,
                            x.Attributes.HasFlag(FileAttributes.ReadOnly));
                    }).ToArray();
        }

        public IStorageItem GetInfo(string path)
        {
            // Return null if the path is a fake root path such as training or sessions
            // These do not exist in the file system
            if (StoragePath.PathIsValid(path, _allowOutside) == false)
            {
                return null;
            }

            string fullPath = ToLocalPath(path);
            // The returned item carries the normalized storage path, not the caller's spelling of
            // it.
            path = PathEx.Normalize(path);
            if (Directory.Exists(fullPath))
            {
                DirectoryInfo di = new DirectoryInfo(fullPath);
                return new FileStorageItem(di.Name, path, fullPath, true, di.LastWriteTimeUtc, 0,
                                           di.Attributes.HasFlag(FileAttributes.ReadOnly));
            }

            if (File.Exists(fullPath))
            {
                FileInfo fi = new FileInfo(fullPath);
                return new FileStorageItem(fi.Name, path, fullPath, false, fi.LastWriteTimeUtc, fi.Length,
                                           fi.Attributes.HasFlag(FileAttributes.ReadOnly));
            }

            return null;
        }

        /// <summary>
        /// Accepts an absolute or relative local path. Returns null when ToStoragePath cannot map
        /// it, which happens outside the root unless _allowOutside is set.
        /// </summary>
        public IStorageItem GetInfoLocal(string path)
        {
            if (path == null)
                return null;
            path = ToStoragePath(path);
            if (path == null)
                return null;
            return this.GetInfo(path);
        }

        /// <summary>
        /// Reads the whole file into memory in one call, with no retry. IO exceptions propagate to
        /// the caller.
        /// </summary>
        public byte[] Read(string path)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            var fullPath = ToLocalPath(path);
            return File.ReadAllBytes(fullPath);
        }

        /// <summary>
        /// Replaces the file's contents with count bytes starting at data[offset], creating any
        /// missing parent directories. For a new file, Created is raised with size 0 before the
        /// write. Modified is raised afterwards with the final length, which equals count because
        /// the file is truncated first.
        /// </summary>
        public void Write(string path, byte[] data, int offset, int count)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var fullPath = ToLocalPath(path);
            var dirName = System.IO.Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            path = PathEx.Normalize(path);
            if (!File.Exists(fullPath))
            {
                this.RaiseCreated(false, path, DateTime.UtcNow, 0);
            }

            long length = 0;
            using (var stream = new FileStream(fullPath, FileMode.OpenOrCreate))
            {
                // SetLength(0) is needed because OpenOrCreate keeps the old contents. Without it,
                // a shorter write would leave stale bytes at the end.
                stream.SetLength(0);
                stream.Seek(0, SeekOrigin.Begin);
                stream.Write(data, offset, count);
                length = stream.Length;
            }

            RaiseModified(false, path, DateTime.UtcNow, length, this.EventThrottle);
        }

        /// <summary>
        /// Open for reading
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public Stream OpenRead(string path)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            var fullPath = ToLocalPath(path);
            Exception? exception = null;

            // Makes at most two attempts. A missing file or directory is retried at once, while
            // other failures such as sharing violations wait 100 ms. FileShare.ReadWrite lets the
            // file be opened even while another handle is writing to it. After the last failure
            // the last exception is thrown.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    return new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch (FileNotFoundException fnfe)
                {
                    exception = fnfe;
                    AppLog.WriteError("Storage", "File not found " + fullPath + ".");
                    continue;
                }
                catch (DirectoryNotFoundException fnfe)
                {
                    exception = fnfe;
                    AppLog.WriteError("Storage", "File not found " + fullPath + ".");
                    continue;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    AppLog.WriteError("Storage", $"Failed to open file {fullPath}. {ex.Message} Try {attempt + 1} of 3.");
                    Thread.Sleep(100);
                    continue;
                }
            }

            if (exception != null)
            {
                throw exception;
            }
            return null;
        }

        /// <summary>
        /// Open for writing
        /// </summary>
        /// <param name="path"></param>
        /// <param name="truncate">If true, the file is emptied, set length to zero.</param>
        /// <returns></returns>
        public Stream OpenWrite(string path, bool truncate)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            var fullPath = ToLocalPath(path);
            var dirName = System.IO.Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(dirName))
            {
                Directory.CreateDirectory(dirName);
            }
            path = PathEx.Normalize(path);
            Exception? exception = null;
            for (int n = 0; n < 3; n++)
            {
                try
                {
                    // This must be checked before the FileStream is created, because OpenOrCreate
                    // makes the file exist.
                    bool isNew = !File.Exists(fullPath);
                    Stream stream = new FileStream(fullPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
                    if (truncate)
                    {
                        // Truncation happens on the raw stream before wrapping. On its own,
                        // therefore, it does not mark the wrapper as modified.
                        stream.SetLength(0);
                    }
                    // The wrapper raises Modified on Flush or Close after any write, so callers
                    // must close it for the change to be reported.
                    stream = new FileStorageStream(stream, this, path);
                    if (isNew)
                    {
                        this.RaiseCreated(false, path, DateTime.UtcNow, 0);
                    }
                    return stream;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    AppLog.WriteError("Storage", $"Failed to open file {fullPath}. {ex.Message} Try {n+1} of 3.");
                    Thread.Sleep(500);
                    continue;
                }
            }

            if (exception != null)
            {
                throw exception;
            }
            return null;
        }

        /// <summary>
        /// Copies a file or a whole directory tree. Copy does not raise storage events itself.
        /// </summary>
        public void Copy(string fromPath, string toPath)
        {
            StoragePath.ThrowIfPathInvalid(fromPath, _allowOutside);
            StoragePath.ThrowIfPathInvalid(toPath, _allowOutside);

            fromPath = PathEx.Normalize(fromPath);
            toPath = PathEx.Normalize(toPath);

            // Copying onto itself picks a free sibling name instead. For a directory '/docs/x',
            // the candidates are '/docs/x - Copy' and then '/docs/x - Copy 2' up to '- Copy 9'.
            // For '/docs/a.txt' the candidate is '/docs/a - Copy.txt', with the extension kept
            // after the suffix. If all nine names are taken, the last candidate is used anyway.
            if (fromPath == toPath)
            {
                if (GetInfo(toPath).IsDirectory)
                {
                    for (int i = 1; i < 10; ++i)
                    {
                        if (i == 1)
                        {
                            toPath = fromPath + " - Copy";
                        }
                        else
                        {
                            toPath = fromPath + " - Copy " + i;
                        }
                        if (GetInfo(toPath) == null)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 1; i < 10; ++i)
                    {
                        var basedir = System.IO.Path.GetDirectoryName(fromPath) + "/" + System.IO.Path.GetFileNameWithoutExtension(fromPath);
                        if (i == 1)
                        {
                            toPath = basedir + " - Copy";
                        }
                        else
                        {
                            toPath = basedir + " - Copy " + i;
                        }
                        toPath = PathEx.Normalize(toPath + System.IO.Path.GetExtension(fromPath));
                        if (GetInfo(toPath) == null)
                        {
                            break;
                        }
                    }
                }
            }
            var fullPath = ToLocalPath(fromPath);
            var fullPathTo = ToLocalPath(toPath);

            // The same suffix is appended to both paths, so an equal destination matches while a
            // sibling such as 'ab' does not match the source 'a'.
            if ((fullPathTo + "/").StartsWith(fullPath + "/"))
            {
                throw new ArgumentException("The destination folder is a subfolder of the source folder");
            }

            if (Directory.Exists(fullPath))
            {
                // Only files are enumerated, so empty subdirectories are not recreated in the
                // destination. The file's path is rebased from the source root onto the
                // destination root. File.Copy is called without overwrite, so an existing target
                // file makes it throw part way through the tree.
                foreach (string dirPath in Directory.GetFiles(fullPath, "*",
                    SearchOption.AllDirectories))
                {
                    if (!dirPath.StartsWith(fullPath))
                        throw new InvalidDataException();

                    string fileCopyPath = System.IO.Path.GetFullPath(fullPathTo + "/" + dirPath.Substring(fullPath.Length));
                    var fileCopyDir = System.IO.Path.GetDirectoryName(fileCopyPath);
                    if (!string.IsNullOrWhiteSpace(fileCopyDir))
                    {
                        Directory.CreateDirectory(fileCopyDir);
                    }
                    File.Copy(dirPath, fileCopyPath);
                }

                return;
            }

            if (File.Exists(fullPath))
            {
                File.Copy(fullPath, fullPathTo);
                return;
            }

            throw new FileNotFoundException("File or directory not found.", fromPath);
        }

        /// <summary>
        /// Renames through Directory.Move or File.Move and then raises Renamed with the normalized
        /// storage paths. It throws FileNotFoundException when the source is neither a directory
        /// nor a file.
        /// </summary>
        public void Move(string fromPath,  string toPath)
        {
            StoragePath.ThrowIfPathInvalid(fromPath, _allowOutside);
            StoragePath.ThrowIfPathInvalid(toPath, _allowOutside);

            fromPath = PathEx.Normalize(fromPath);
            toPath = PathEx.Normalize(toPath);

            var fullPath = ToLocalPath(fromPath);
            var fullPathTo = ToLocalPath(toPath);

            if (Directory.Exists(fullPath))
            {
                Directory.Move(fullPath, fullPathTo);
                RaiseRenamed(true, fromPath, toPath, DateTime.UtcNow);
                return;
            }

            if (File.Exists(fullPath))
            {
                File.Move(fullPath, fullPathTo);
                RaiseRenamed(false, fromPath, toPath, DateTime.UtcNow);
                return;
            }

            throw new FileNotFoundException("File or directory not found.", fromPath);
        }

        /// <summary>
        /// Deletes a file, or a directory recursively, and raises Deleted. A path that exists as
        /// neither is ignored without error.
        /// </summary>
        public void Delete(string path)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            path = PathEx.Normalize(path);
            var fullPath = ToLocalPath(path);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath) ;
                RaiseDeleted(false, path, DateTime.UtcNow);
                return;
            }

            if (Directory.Exists(fullPath))
            {
                Directory.Delete(fullPath, true);
                RaiseDeleted(true, path, DateTime.UtcNow);
            }
        }

        public void CreateDirectory(string path)
        {
            StoragePath.ThrowIfPathInvalid(path, _allowOutside);

            path = PathEx.Normalize(path);
            var fullPath = ToLocalPath(path);
            Directory.CreateDirectory(fullPath);
            RaiseCreated(true, path, DateTime.Now, 0);
        }

        /// <summary>
        /// Throws for null or whitespace input. The leading '/' is trimmed so that Path.Combine
        /// does not treat the storage path as rooted and discard _rootDirectory. For example, root
        /// C:\data and '/a/b.txt' give C:\data\a\b.txt. If the path is too long, the error is
        /// logged and an empty string is returned.
        /// </summary>
        public string ToLocalPath(string storagePath)
        {
            if (string.IsNullOrWhiteSpace(storagePath))
            {
                throw new ArgumentNullException();
            }

            StoragePath.ThrowIfPathInvalid(storagePath, _allowOutside);
            storagePath = PathEx.Normalize(storagePath);

            string fullPath = "";
            try
            {
                fullPath = Path.GetFullPath(Path.Combine(_rootDirectory, storagePath.TrimStart('/')));
            }
            catch(PathTooLongException pTLe)
            {
                AppLog.WriteError("FileStorage", "The specified path is too long. " + pTLe.Message);
            }

            return fullPath;
        }

        /// <summary>
        /// Maps a local path back to a storage path. Inside the root, the root prefix is cut off
        /// and the rest is normalized. Outside the root, it returns the relative path, possibly
        /// starting with '..', when _allowOutside is set, and null otherwise. The root itself does
        /// not count as inside, because the parent is compared with a trailing separator, so it
        /// gets null or the relative path '.'.
        /// </summary>
        internal string? ToStoragePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException();
            }

            path = Path.GetFullPath(path);

            var relativePath = Path.GetRelativePath(RootDirectory, path);

            if (IsPathInsideOther(path, RootDirectory) == false)
            {
                if (_allowOutside)
                {
                    path = relativePath;
                    path = PathEx.Normalize(path);
                    return path;
                }

                return null;
            }
            return PathEx.Normalize(path.Substring(_rootDirectory.Length));
        }

        /// <summary>
        /// Not safe! Text based comparison that does not account for OS specific behaviors.
        /// But works in our specific case.
        /// </summary>
        /// <param name="pathToCheck"></param>
        /// <param name="potentialParent"></param>
        private static bool IsPathInsideOther(string pathToCheck, string potentialParent)
        {
            // The parent gets exactly one trailing separator, so C:\data2 is not reported as
            // inside C:\data. The comparison ignores case.
            string normalizedChildPath = Path.GetFullPath(pathToCheck)
                                              .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            string normalizedParentPath = Path.GetFullPath(potentialParent)
                                             .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                             + Path.DirectorySeparatorChar;

            return normalizedChildPath.StartsWith(normalizedParentPath, StringComparison.OrdinalIgnoreCase);
        }

        private bool disposedValue;

        /// <summary>
        /// The guard makes repeated calls dispose the watchers only once, and the base class is
        /// always given the call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)
                    _fileWatcher?.Dispose();
                    _fileWatcher = null;
                    _directoryWatcher?.Dispose();
                    _directoryWatcher = null;
                }

                // To detect redundant calls
                disposedValue = true;
            }

            base.Dispose(disposing);
        }
    }
}
