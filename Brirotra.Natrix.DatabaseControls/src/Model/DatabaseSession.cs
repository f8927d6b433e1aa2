using System;

namespace Brirotra.Natrix.DatabaseControls.Model
{
    /// <summary>
    /// A session already in the database, as the import service matches it: its id and the
    /// storage path of its session file.
    /// </summary>
    public class DatabaseSession
    {
        public Guid SessionId { get; }

        public string SessionFilePath { get; }

        public DatabaseSession(Guid sessionId, string sessionFilePath)
        {
            SessionId = sessionId;
            SessionFilePath = sessionFilePath;
        }
    }
}
