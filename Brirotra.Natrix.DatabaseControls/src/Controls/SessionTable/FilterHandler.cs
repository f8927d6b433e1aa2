using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Brirotra.Natrix.DatabaseControls.Controls.SessionTable;

/// <summary>
/// Carries the column filters of one session table: each filtering column header subscribes to
/// Filter, and Refresh re-runs them all over the table's collection view.
/// </summary>
public class FilterHandler
{
    private readonly CollectionViewSource _source;
    private FilterEventHandler _filter;

    public FilterHandler(CollectionViewSource source)
    {
        _source = source;
    }

    public event FilterEventHandler Filter
    {
        add
        {
            _filter += value;
            _source.Filter += value;
        }
        remove
        {
            _filter -= value;
            _source.Filter -= value;
        }
    }

    /// <summary>
    /// The subscribers' targets in subscription order.
    /// </summary>
    public IEnumerable<object> GetAllInvocationTargets() =>
        _filter?.GetInvocationList().Select(x => x.Target) ?? Enumerable.Empty<object>();

    public void Refresh() => _source.View?.Refresh();
}
