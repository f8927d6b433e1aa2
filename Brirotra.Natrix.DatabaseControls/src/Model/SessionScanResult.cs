using System.Collections.ObjectModel;
using Brirotra.Natrix.DatabaseControls.ViewModels.SessionSelection;

namespace Brirotra.Natrix.DatabaseControls.Model
{
    /// <summary>
    /// The rows a directory scan found, one per session, each with a cell per track to import.
    /// </summary>
    public class SessionScanResult
    {
        public ObservableCollection<SessionSelectionRowViewModel> RowsLoading { get; } = new();
    }
}
