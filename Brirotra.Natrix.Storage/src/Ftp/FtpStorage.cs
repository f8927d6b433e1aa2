/*
 * Implements the storage interface over FTP with FtpWebRequest, building a fresh request for each
 * operation through CreateRequest, which validates the path, turns backslashes into slashes and
 * sets binary, passive transfer with the stored credentials. Lookups list the parent directory and
 * parse each Unix-style line with FtpStorageItem.Parse. Recursive delete, recursive listing and
 * directory creation are all built from these single-level listings. Successful changes queue
 * events through the StorageBase Raise methods, and the event worker started in the constructor
 * delivers them later.
 */
using System.Net;

namespace Brirotra.Natrix.Storage.Ftp
{
    public class FtpStorage : StorageBase, IStorage
    {
        public string UserName { get; }
        public string Password { get; }
        public string Host { get; set; }
        public int Port { get; set; }

        /// <summary>
        /// Passing true makes the base keep a pending-event map, and StartEventWorker starts the
        /// timer that flushes it, so every instance delivers Changed events.
        /// </summary>
        public FtpStorage(string hostname, int port, string userName, string password) : base(true)
        {
            Host = hostname;
            Port = port;
            UserName = userName;
            Password = password;
            StartEventWorker();
        }


        private FtpWebRequest CreateRequest(string path, string command)
        {
            StoragePath.ThrowIfPathInvalid(path);

            var request = (FtpWebRequest)WebRequest.Create(($"ftp://{Host}:{Port}/" + path.Replace('\\', '/').Trim('/')));
            request.Method = command;
            request.Credentials = new NetworkCredential(UserName, Password);
            // Binary mode transfers bytes unchanged, and passive mode has the client open the data
            // connection.
            request.UseBinary = true;
            request.UsePassive = true;
            return request;
        }

        public void Copy(string fromPath, string toPath)
        {
            StoragePath.ThrowIfPathInvalid(toPath);
            StoragePath.ThrowIfPathInvalid(fromPath);
            fromPath = Io.PathEx.Normalize(fromPath);
            toPath = Io.PathEx.Normalize(toPath);
            var _ = GetInfo(fromPath);
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes a file, or a directory with everything below it. A null result from GetInfo
        /// becomes FileNotFoundException, and since GetInfo also returns null when its listing
        /// throws, a failed listing surfaces the same way.
        /// </summary>
        public void Delete(string path)
        {
            path = Io.PathEx.Normalize(path);
            var info = GetInfo(path);
            if (info == null)
            {
                throw new FileNotFoundException();
            }

            if (info.IsDirectory)
            {
                // Files go first and directories follow, longest path first, so each directory is
                // already empty when it is removed, e.g. /a/b/c before /a/b, with the requested
                // directory itself last.
                var result = ListRecursive(info.Path);
                foreach (var x in result.Where(x => !x.IsDirectory))
                {
                    DeleteFile(x.Path);
                }
                foreach (var x in result.Where(x => x.IsDirectory).OrderByDescending(x => x.Path.Length))
                {
                    RemoveDirectory(x.Path);
                }
                RemoveDirectory(path);
            }
            else
            {
                DeleteFile(path);
            }
        }

        /// <summary>
        /// Finds an item by listing its parent directory and returning the parsed entry whose path
        /// equals the normalized request, e.g. /a/b.txt is looked up in the listing of /a. It
        /// returns null when no entry matches, and also when the request, the read or Parse of any
        /// line throws.
        /// </summary>
        public IStorageItem? GetInfo(string path)
        {
            path = Io.PathEx.Normalize(path);
            string parentDirectory = Io.PathEx.Normalize(Path.GetDirectoryName(path));
            var request = CreateRequest(parentDirectory, WebRequestMethods.Ftp.ListDirectoryDetails);
            try
            {
                using (var sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var item = FtpStorageItem.Parse(parentDirectory, line);
                        if (item.Path == path)
                        {
                            return item;
                        }
                    }
                }
            }
            catch (Exception _)
            {
                return null;
            }

            return null;
        }

        public IStorageItem? GetInfoLocal(string localFilePath) => null;

        /// <summary>
        /// The recursive branch returns ListRecursive and ignores filter. The flat branch accepts
        /// only "*" and throws NotSupportedException for any other filter.
        /// </summary>
        public IStorageItem[] List(string path, bool recursive = false, string filter = "*")
        {
            var request = CreateRequest(path, WebRequestMethods.Ftp.ListDirectoryDetails);
            if (recursive)
            {
                return ListRecursive(path).ToArray();
            }

            if (filter != "*")
            {
                throw new NotSupportedException();
            }

            var result = new List<IStorageItem>();
            using (var sr = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines holding "->" are symbolic links and are dropped, so links never appear
                    // in a flat listing, although ListRecursive and GetInfo keep them.
                    if (line.Contains("->"))
                    {
                        continue;
                    }
                    var item = FtpStorageItem.Parse(path, line);
                    result.Add(item);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Moves a file or directory to another location.
        /// </summary>
        public void Move(string fromPath, string toPath)
        {
            StoragePath.ThrowIfPathInvalid(toPath);
            StoragePath.ThrowIfPathInvalid(fromPath);
            fromPath = Io.PathEx.Normalize(fromPath);
            toPath = Io.PathEx.Normalize(toPath);
            var fromInfo = GetInfo(fromPath);


            // A single FTP rename moves the item, and RenameTo takes the normalized destination
            // path.
            var request = CreateRequest(fromPath, WebRequestMethods.Ftp.Rename);
            request.RenameTo = toPath;
            request.GetResponse().Dispose();
            // A directory that stays in the same parent is reported as renamed. A directory moved
            // to another parent is reported as a delete of the old path plus a create of the new
            // one. A file is always reported as renamed, e.g. /a/x to /b/x.
            if (fromInfo.IsDirectory)
            {
                if (Path.GetDirectoryName(fromPath) == Path.GetDirectoryName(toPath))
                {
                    RaiseRenamed(true, fromPath, toPath, DateTime.UtcNow);

                }
                else
                {
                    RaiseDeleted(true, fromPath, DateTime.UtcNow);
                    RaiseCreated(true, toPath, DateTime.UtcNow, 0);
                }
            }
            else
            {
                RaiseRenamed(false, fromPath, toPath, DateTime.UtcNow);
            }

        }

        /// <summary>
        /// Returns the response's download stream, and the caller must dispose it, as Read does.
        /// </summary>
        public Stream OpenRead(string path)
        {
            var request = CreateRequest(path, WebRequestMethods.Ftp.DownloadFile);
            return request.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// Creates any missing parent directories first, queues a Created event before any byte is
        /// written, and returns the upload stream; the upload goes out as the caller writes and
        /// closes that stream.
        /// </summary>
        public Stream OpenWrite(string path, bool truncate)
        {
            StoragePath.ThrowIfPathInvalid(path);
            path = Io.PathEx.Normalize(path);
            var parent = Io.PathEx.Normalize(Path.GetDirectoryName(path));
            CreateDirectory(parent);
            RaiseCreated(false, path, DateTime.UtcNow, 0);
            var request = CreateRequest(path, WebRequestMethods.Ftp.UploadFile);
            return request.GetRequestStream();
        }

        /// <summary>
        /// Buffers the whole file in memory, so the result size equals the remote file size.
        /// </summary>
        public byte[] Read(string path)
        {
            StoragePath.ThrowIfPathInvalid(path);
            path = Io.PathEx.Normalize(path);
            using (var stream = OpenRead(path))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Writes count bytes from array starting at offset, then queues a Modified event with
        /// EventThrottle. If the Created entry that OpenWrite queued for the same path is still
        /// pending, the two merge into one entry carrying both flags.
        /// </summary>
        public void Write(string path, byte[] array, int offset, int count)
        {
            StoragePath.ThrowIfPathInvalid(path);
            path = Io.PathEx.Normalize(path);
            using (var stream = OpenWrite(path, true))
            {
                stream.Write(array, offset, count);
            }
            RaiseModified(false, path, DateTime.UtcNow, count, EventThrottle);
        }

        /// <summary>
        /// Walks each prefix from the root down, e.g. /a/b gives /, /a and /a/b. The root is
        /// skipped and existing directories are left alone. An existing file on the way raises
        /// IOException, and each missing level is made with its own request.
        /// </summary>
        public void CreateDirectory(string path)
        {
            StoragePath.ThrowIfPathInvalid(path);
            path = Io.PathEx.Normalize(path);
            var dirs = StoragePath.GetPartialPaths(path);
            foreach (var dir in dirs)
            {
                if (dir == "/")
                {
                    continue;
                }
                var info = GetInfo(dir);
                if (info != null)
                {
                    if (!info.IsDirectory)
                        throw new System.IO.IOException("Found file " + path + ". Expected directory.");
                    continue;
                }
                var request = CreateRequest(dir, WebRequestMethods.Ftp.MakeDirectory);
                using var response = (FtpWebResponse)request.GetResponse();
                switch (response.StatusCode)
                {
                    case FtpStatusCode.CommandOK:
                    case FtpStatusCode.FileActionOK:
                    case FtpStatusCode.PathnameCreated:
                        // Each Created event carries the full requested path rather than the level
                        // just made, so creating several levels merges into one pending entry for
                        // that path.
                        RaiseCreated(true, path, DateTime.UtcNow, 0);
                        break;
                    default:
                        throw new System.IO.IOException($"Operation failed with {response.StatusCode}. {response.ExitMessage}");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Depth-first walk with an explicit stack: each popped directory is listed once, every
        /// parsed entry is collected, and subdirectories are pushed to be listed later. The result
        /// holds the whole tree below path but not path itself. Link lines stay in as non-directory
        /// entries, and a line that Parse rejects throws out of the walk.
        /// </summary>
        private List<FtpStorageItem> ListRecursive(string path)
        {
            var result = new List<FtpStorageItem>();
            var dirStack = new Stack<string>();
            dirStack.Push(path);
            while (dirStack.Count > 0)
            {
                var dir = dirStack.Pop();
                var request = CreateRequest(dir, WebRequestMethods.Ftp.ListDirectoryDetails);
                using (var sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var item = FtpStorageItem.Parse(dir, line);
                        result.Add(item);
                        if (item.IsDirectory)
                        {
                            dirStack.Push(item.Path);
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Queues a Deleted directory event only for the listed success statuses; any other status
        /// raises IOException with the server's exit message.
        /// </summary>
        private void RemoveDirectory(string path)
        {
            var request = CreateRequest(path, WebRequestMethods.Ftp.RemoveDirectory);
            using var response = (FtpWebResponse)request.GetResponse();
            switch (response.StatusCode)
            {
                case FtpStatusCode.CommandOK:
                case FtpStatusCode.FileActionOK:
                case FtpStatusCode.PathnameCreated:
                    RaiseDeleted(true, path, DateTime.UtcNow);
                    break;
                default:
                    throw new System.IO.IOException($"Operation failed with {response.StatusCode}. {response.ExitMessage}");
            }
        }
        /// <summary>
        /// Works like RemoveDirectory but issues a file delete and queues a non-directory Deleted
        /// event.
        /// </summary>
        private void DeleteFile(string path)
        {
            var request = CreateRequest(path, WebRequestMethods.Ftp.DeleteFile);
            using var response = (FtpWebResponse)request.GetResponse();
            switch (response.StatusCode)
            {
                case FtpStatusCode.CommandOK:
                case FtpStatusCode.FileActionOK:
                case FtpStatusCode.PathnameCreated:
                    RaiseDeleted(false, path, DateTime.UtcNow);
                    break;
                default:
                    throw new System.IO.IOException($"Operation failed with {response.StatusCode}. {response.ExitMessage}");
            }
        }
    }
}
