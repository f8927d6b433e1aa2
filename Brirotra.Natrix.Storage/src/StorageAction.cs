/*
 * Describes one copy or move between two storage instances and runs it through Execute. When
 * source and destination are the same object, the work goes to that storage's own Copy or Move.
 * Otherwise the bytes are streamed from OpenRead into OpenWrite, and a move deletes the source
 * only after the copy returns.
 */
namespace Brirotra.Natrix.Storage
{
    public class StorageAction
    {
        public StorageActionType Type { get; }
        public IStorage SourceStorage { get; }
        public string SourcePath { get; }
        public IStorage DestinationStorage { get; }
        public string DestinationPath { get; }

        public StorageAction(StorageActionType type, IStorage srcStorage, string srcPath, IStorage destStorage, string destPath)
        {
            Type = type;
            SourcePath = srcPath;
            SourceStorage = srcStorage;
            DestinationPath = destPath;
            DestinationStorage = destStorage;
        }

        /// <summary>
        /// Keeps the source's file name under the destination directory, e.g. srcPath /in/a.txt
        /// with destDirectory /out gives /out/a.txt.
        /// </summary>
        public static StorageAction Create(StorageActionType type, IStorage srcStorage, string srcPath, IStorage destStorage, string destDirectory)
        {
            var destPath = Brirotra.Io.PathEx.Normalize(destDirectory + "/" + Path.GetFileName(srcPath));
            return new StorageAction(type, srcStorage, srcPath, destStorage, destPath);
        }

        public void Execute()
        {
            switch (Type)
            {
                case StorageActionType.CopyFile:
                    CopyFile();
                    break;
                case StorageActionType.MoveFile:
                    MoveFile();
                    break;
                case StorageActionType.CopyDirectory:
                    CopyDirectory();
                    break;
                case StorageActionType.MoveDirectory:
                    MoveDirectory();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected void CopyFile()
        {
            // Reference equality picks the branch: the same instance copies in place, while
            // different instances stream the content through.
            if (SourceStorage == DestinationStorage)
            {
                SourceStorage.Copy(SourcePath, DestinationPath);
            }
            else
            {
                using (var src = SourceStorage.OpenRead(SourcePath))
                using (var dest = DestinationStorage.OpenWrite(DestinationPath, true))
                {
                    src.CopyTo(dest);
                }
            }
        }

        protected void MoveFile()
        {
            if (SourceStorage == DestinationStorage)
            {
                SourceStorage.Move(SourcePath, DestinationPath);
            }
            else
            {
                // Delete runs only if the copy returned without throwing, so a failed transfer
                // leaves the source in place.
                CopyFile();
                SourceStorage.Delete(SourcePath);
            }
        }

        protected void CopyDirectory()
        {
            if (SourceStorage == DestinationStorage)
            {
                SourceStorage.Copy(SourcePath, DestinationPath);
            }
            else
            {
                // Only files are copied, so directories without files are not recreated. Each file
                // keeps its path relative to SourcePath, e.g. source /in and file /in/sub/a.txt
                // append /sub/a.txt to DestinationPath.
                var files = SourceStorage.List(SourcePath, true).Where(x => !x.IsDirectory);
                foreach (var file in files)
                {
                    var destPath = Brirotra.Io.PathEx.Normalize(DestinationPath + "/" + file.Path.Substring(SourcePath.Length));
                    using (var src = SourceStorage.OpenRead(file.Path))
                    using (var dest = DestinationStorage.OpenWrite(destPath, true))
                    {
                        src.CopyTo(dest);
                    }
                }
            }
        }
        protected void MoveDirectory()
        {
            if (SourceStorage == DestinationStorage)
            {
                SourceStorage.Move(SourcePath, DestinationPath);
            }
            else
            {
                CopyDirectory();
                SourceStorage.Delete(SourcePath);
            }
        }
    }
}
