/*
 * Flag values for the kind of change a storage event reports, so that one value can carry several
 * kinds, for example Created | Modified is 6.
 */
using System;

namespace Brirotra.Natrix.Storage
{
    [Flags]
    public enum StorageMonitorChangeType
    {
        None=0,
        Renamed=1<<0,
        Modified=1<<1,
        Created=1<<2,
        Deleted=1<<3
    }
}
