/*
 * Flag permissions for an FTP item that can be combined, for example Read | Write is 6.
 */
using System;

namespace Brirotra.Natrix.Storage.Ftp
{
    [Flags]
    public enum FtpItemPermission
    {
        None=0,
        Execute=1<<0,
        Read=1<<1,
        Write=1<<2
    }
}
