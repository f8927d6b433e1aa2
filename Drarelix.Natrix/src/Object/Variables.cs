/*
 * Keeps, for each variable name, the history of expressions assigned to it, so callers can read
 * the latest value, the first one, or both through enumeration. Assignment appends only when the
 * value differs by reference from the current last one, and Replace substitutes an expression
 * throughout all histories. Clone copies the histories so later assignments on either container
 * stay separate, while the expressions themselves are shared.
 */
using Drarelix.Natrix.Object.Expressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Variables container.
    /// This class is not thread-safe !
    /// </summary>
    public class Variables : IEnumerable<(string name, IExpression first, IExpression last)>
    {
        private readonly Dictionary<string, List<IExpression>> _items;

        public Variables()
        {
            _items = new Dictionary<string, List<IExpression>>();
        }

        private Variables(IDictionary<string, List<IExpression>> items)
        {
            _items = new Dictionary<string, List<IExpression>>(items);
        }

        public Variables Clone()
        {
            return new Variables(_items.ToDictionary(x => x.Key, x => x.Value.ToList()));
        }

        /// <summary>
        /// Set/Get value of variable.
        /// </summary>
        public IExpression this[string name]
        {
            get
            {
                // An unknown name throws KeyNotFoundException from the dictionary; use TryGetValue
                // to probe.
                return _items[name].Last();
            }
            set
            {
                if (!_items.TryGetValue(name, out var list))
                {
                    list = new List<IExpression>();
                    _items.Add(name, list);
                }
                // Interface comparison here is by reference, so x = a, x = a, x = b leaves the
                // history [a, b].
                if (list.LastOrDefault() != value)
                    list.Add(value);
            }
        }

        public IEnumerator<(string name, IExpression first,  IExpression last)> GetEnumerator()
        {
            foreach (var kv in _items)
            {
                yield return (kv.Key, kv.Value.First(),  kv.Value.Last());
            }
        }

        public bool TryGetValue(string name, out IExpression result, bool first = false)
        {
            if (_items.TryGetValue(name, out var list))
            {
                // With first set, returns the initial assignment instead of the latest, e.g. a
                // rather than b for the history above.
                result = first ? list.First() : list.Last();
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Replace all occurences
        /// </summary>
        /// <param name="oldExp"></param>
        /// <param name="newExp"></param>
        public void Replace(IExpression oldExp, IExpression newExp)
        {
            foreach (var kv in _items)
            {
                var list = kv.Value;
                for (int i = 0; i < list.Count; i++)
                {
                    // Matches by reference, so an equal but distinct expression is left in place.
                    if (list[i] == oldExp)
                        list[i] = newExp;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
