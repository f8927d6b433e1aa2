using System;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// One file system change, possibly several flags combined after throttling.
/// </summary>
public class SolutionExplorerMonitorEventArgs : EventArgs
{
    /// <summary>Gets the events that occurred on the file or directory.</summary>
    public SolutionExplorerMonitorChangeType Events { get; set; }

    /// <summary>Gets the time the event was handled.</summary>
    public DateTime EventTime { get; set; }

    /// <summary>Gets the time the event was in throttled state.</summary>
    public TimeSpan Throttled { get; set; }

    /// <summary>Gets the fully qualified path of the affected file or directory.</summary>
    public string Path { get; }

    /// <summary>
    /// True if path is a directory, false otherwise (as well as if directory
    /// did no longer exist).
    /// </summary>
    public bool IsDirectory { get; }

    /// <summary>Size of the file (0 for directories).</summary>
    public long Size { get; set; }

    /// <summary>Time of the last modification.</summary>
    public DateTime Modified { get; set; }

    /// <summary>Gets the original path for renames.</summary>
    /// <remarks>Always <c>null</c> except when the event is <c>Renamed</c>.</remarks>
    public string OldPath { get; set; }

    /// <summary>
    /// Defaults to false; the constructor never sets it, so a producer must assign it after
    /// construction.
    /// </summary>
    public bool WasTemporary { get; set; } = false;

    /// <summary>
    /// Path and IsDirectory are fixed once built; the other fields stay settable after
    /// construction.
    /// </summary>
    public SolutionExplorerMonitorEventArgs(SolutionExplorerMonitorChangeType events,
        DateTime eventTime,
        TimeSpan throttled,
        string path,
        bool isDirectory,
        long size,
        DateTime modified,
        string oldPath = null)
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
