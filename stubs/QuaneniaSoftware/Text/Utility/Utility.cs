// Stand-in for the collection and object helpers of QuaneniaSoftware.Text.Utility (the suite's text framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.Text.Utility
{
    /// <summary>
    /// An object that has a key.
    /// </summary>
    public interface IKeyedObject
    {
        string Key { get; }
    }

    /// <summary>
    /// Event data naming the item of a collection change.
    /// </summary>
    public class CollectionChangeEventArgs<T> : EventArgs
    {
        public CollectionChangeEventArgs(int index, T item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }

        public T Item { get; }
    }

    /// <summary>
    /// A list that reports its changes.
    /// </summary>
    public interface IObservableCollection<T> : IList<T>
    {
        event EventHandler<CollectionChangeEventArgs<T>> ItemAdded;
    }

    /// <summary>
    /// An observable list whose items are found by key.
    /// </summary>
    public interface IKeyedObservableCollection<T> : IObservableCollection<T> where T : IKeyedObject
    {
        T this[string key] { get; }

        bool Contains(string key);

        int IndexOf(string key);

        bool Remove(string key);
    }

    /// <summary>
    /// An observable list guarded by a lock.
    /// </summary>
    public class SimpleSynchronizedCollection<T> : IObservableCollection<T>, ICollection
    {
        private readonly List<T> items = new List<T>();
        private readonly object syncRoot = new object();

        public event EventHandler<CollectionChangeEventArgs<T>> ItemAdded;

        public int Count { get { lock (syncRoot) return items.Count; } }

        public virtual bool IsReadOnly => false;

        public T this[int index]
        {
            get { lock (syncRoot) return items[index]; }
            set { RemoveAt(index); Insert(index, value); }
        }

        public void Add(T item)
        {
            Insert(Count, item);
        }

        public void Insert(int index, T item)
        {
            lock (syncRoot)
            {
                OnItemAdding(index, item);
                items.Insert(index, item);
                OnItemAdded(index, item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (syncRoot)
            {
                items.RemoveAt(index);
            }
        }

        public bool Remove(T item)
        {
            lock (syncRoot)
            {
                int index = items.IndexOf(item);
                if (index < 0)
                    return false;
                RemoveAt(index);
                return true;
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                while (items.Count > 0)
                    RemoveAt(items.Count - 1);
            }
        }

        public bool Contains(T item) { lock (syncRoot) return items.Contains(item); }

        public int IndexOf(T item) { lock (syncRoot) return items.IndexOf(item); }

        public void CopyTo(T[] array, int arrayIndex) { lock (syncRoot) items.CopyTo(array, arrayIndex); }

        public IEnumerator<T> GetEnumerator()
        {
            lock (syncRoot)
                return items.ToArray().AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        object ICollection.SyncRoot => syncRoot;

        bool ICollection.IsSynchronized => true;

        void ICollection.CopyTo(Array array, int index) { lock (syncRoot) ((ICollection)items).CopyTo(array, index); }

        protected virtual void OnItemAdding(int index, T item) { }

        protected virtual void OnItemAdded(int index, T item) => ItemAdded?.Invoke(this, new CollectionChangeEventArgs<T>(index, item));
    }

    /// <summary>
    /// An observable list, not guarded by a lock.
    /// </summary>
    public class SimpleObservableCollection<T> : SimpleSynchronizedCollection<T>
    {
    }

    /// <summary>
    /// A synchronized list whose items are found by key.
    /// </summary>
    public class KeyedSynchronizedCollection<T> : SimpleSynchronizedCollection<T>, IKeyedObservableCollection<T> where T : IKeyedObject
    {
        public T this[string key]
        {
            get
            {
                int index = IndexOf(key);
                return index < 0 ? default : this[index];
            }
        }

        public bool Contains(string key) => IndexOf(key) >= 0;

        public int IndexOf(string key)
        {
            int index = 0;
            foreach (T item in this)
            {
                if (item != null && item.Key == key)
                    return index;
                index++;
            }
            return -1;
        }

        public bool Remove(string key)
        {
            int index = IndexOf(key);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }
    }
}
