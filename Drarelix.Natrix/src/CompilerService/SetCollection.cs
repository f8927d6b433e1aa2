/*
 * Keeps disjoint groups of items: joining items merges every existing group that shares one of
 * them into a single group. For example, with {a, b} and {c}, Join(b, c) leaves one group {a, b,
 * c}. Joining no items adds nothing and returns an empty set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.CompilerService;



public class SetCollection<T> : IEnumerable<IReadOnlyCollection<T>>
{
    private readonly HashSet<HashSet<T>> _items;

    public SetCollection()
    {
        _items = new HashSet<HashSet<T>>();
    }

    public ISet<T> Join(params T[] items)
    {
        var result = new HashSet<T>(items);
        foreach (var i in items) {
            // Iterates a copy because groups are removed while looping.
            foreach (var ex in _items.ToList()) {
                if (ex.Contains(i)) {
                    _items.Remove(ex);
                    result.UnionWith(ex);
                }
            }
        }
        if (result.Count > 0) {
            _items.Add(result);
        }
        return result;
    }

    /// <summary>
    /// Scans every group, so the cost grows with the total item count.
    /// </summary>
    public bool Contains(T item)
    {
        return _items.SelectMany(x => x).Contains(item);
    }

    public IEnumerator<IReadOnlyCollection<T>> GetEnumerator()
    {
        return ((IEnumerable<IReadOnlyCollection<T>>)_items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
