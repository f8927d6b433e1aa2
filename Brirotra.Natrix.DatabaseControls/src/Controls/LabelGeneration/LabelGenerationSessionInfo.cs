/*
 * Immutable record of one label generation session: the data file path, the data track name, the
 * session id and the session file name, all set once by the constructor and exposed read-only.
 */
using System;

namespace Brirotra.Natrix.DatabaseControls.Controls.LabelGeneration;

public class LabelGenerationSessionInfo
{
    public string DataFilePath { get; }
    public string DataTrackName { get; }
    public Guid SessionId { get; }
    public string SessionFileName { get; }

    public LabelGenerationSessionInfo(string dataFilePath, string dataTrackName, Guid sessionId, string sessionFilePath)
    {
        DataFilePath = dataFilePath;
        DataTrackName = dataTrackName;
        SessionId = sessionId;
        SessionFileName = sessionFilePath;
    }
}
