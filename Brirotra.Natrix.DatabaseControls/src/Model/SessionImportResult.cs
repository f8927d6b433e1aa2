using System.Collections.Generic;

namespace Brirotra.Natrix.DatabaseControls.Model
{
    /// <summary>
    /// The storage paths of the session files an import wrote.
    /// </summary>
    public class SessionImportResult
    {
        public List<string> UpdatedSessionFiles { get; } = new();
    }
}
