using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Brirotra
{
    /// <summary>
    /// A set of distinct items that reports its changes to bindings
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    public class ObservableHashSet<T> : IReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly HashSet<T> _items = new HashSet<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Number of items
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// True when the set holds the item
        /// </summary>
        public bool Contains(T item) => _items.Contains(item);

        /// <summary>
        /// Add an item; false when it is already there
        /// </summary>
        public virtual bool Add(T item)
        {
            if (!_items.Add(item))
            {
                return false;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return true;
        }

        /// <summary>
        /// Remove an item; false when it was not there
        /// </summary>
        public virtual bool Remove(T item)
        {
            if (!_items.Remove(item))
            {
                return false;
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
            return true;
        }

        /// <summary>
        /// Remove all items
        /// </summary>
        public virtual void Clear()
        {
            _items.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
