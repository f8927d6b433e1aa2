/*
 * Carries one queued change for a path. StorageBase updates the mutable properties in place while
 * the entry waits, so Events can hold several flags, and Throttled together with EventTime decides
 * when the timer delivers the entry. OldPath is filled in only by renames.
 */
namespace Brirotra.Natrix.Storage
{
    public class StorageMonitorEventArgs : EventArgs
    {
        public StorageMonitorChangeType Events { get; set; }
        public DateTime EventTime { get; set; }
        public TimeSpan Throttled { get; set; }
        public string Path { get; }
        public bool IsDirectory { get; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public string? OldPath { get; set; }

        public StorageMonitorEventArgs(StorageMonitorChangeType events, DateTime eventTime, TimeSpan throttled, string path, bool isDirectory, long size, DateTime modified, string? oldPath)
        {
            Events = events;
            EventTime = eventTime;
            Throttled = throttled;
            Path = path;
            IsDirectory = isDirectory;
            Size = size;
            Modified = modified;
            OldPath = oldPath;
        }

    }
}
