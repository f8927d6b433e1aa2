using System;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>Enumeration of monitored types of file or directory changes.</summary>
[Flags]
public enum SolutionExplorerMonitorChangeType
{
    /// <summary>
    /// Flag values are distinct bits so they can be combined, for example Created | Modified = 6.
    /// </summary>
    None = 0,
    Renamed = 1,
    Modified = 2,
    Created = 4,
    Deleted = 8
}
