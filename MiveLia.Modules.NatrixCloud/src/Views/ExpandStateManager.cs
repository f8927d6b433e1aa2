using System.Collections.Generic;

namespace MiveLia.Modules.NatrixCloud.Views;

// We need to keep track of which rows are expanded since we're not currently databinding the expanded state

internal class ExpandStateManager
{
    private readonly HashSet<object> _expanded = [];
    /// <summary>
    /// True adds the key and false removes it. Keys compare by equality, so setting one key true
    /// twice keeps a single entry.
    /// </summary>
    public bool this[object key]
    {
        get => _expanded.Contains(key);
        set
        {
            if (value)
            {
                _expanded.Add(key);
            }
            else
            {
                _expanded.Remove(key);
            }
        }
    }
}
