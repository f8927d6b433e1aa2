using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra
{
    /// <summary>
    /// An append-only list kept in fixed-size chunks, so a long list never needs one large block
    /// of memory and growing it never copies the items already added
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    public class ChunkedCollection<T> : IEnumerable<T>
    {
        private readonly int _chunkSize;
        private readonly List<T[]> _chunks = new List<T[]>();

        /// <summary>
        /// Create an empty collection
        /// </summary>
        /// <param name="chunkSize">Items per chunk</param>
        public ChunkedCollection(int chunkSize)
        {
            _chunkSize = chunkSize;
        }

        /// <summary>
        /// Number of items
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Append an item, starting a new chunk when the last one is full
        /// </summary>
        public void Add(T item)
        {
            if (Count == _chunks.Count * _chunkSize)
            {
                _chunks.Add(new T[_chunkSize]);
            }
            _chunks[Count / _chunkSize][Count % _chunkSize] = item;
            Count++;
        }

        public IEnumerator<T> GetEnumerator() => _chunks.SelectMany(c => c).Take(Count).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
