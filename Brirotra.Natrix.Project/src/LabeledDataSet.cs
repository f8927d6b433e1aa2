using System.Collections;
using System.Collections.Generic;
using Brirotra.Natrix.Interoperability;

namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// Read-only list of recording sessions that also carries the set name, shard target size and
    /// symbol contract. Sessions are only ever appended or cleared; nothing removes or replaces a
    /// single entry.
    /// </summary>
    public class LabeledDataSet : IReadOnlyList<Session>
    {
        /// <summary>
        /// Storage for the label data set.
        /// </summary>
        readonly List<Session> _items;

        /// <summary>
        /// Gets the number of label sessions in the container.
        /// </summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Indexes in insertion order; an index outside 0..Count-1 throws from the underlying list.
        /// </summary>
        public Session this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Gets the name of the label data set.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets the target size of one data shard in MB (before partition with arrange factor, post tensor-flow preprocessing).
        /// </summary>
        /// <remarks>
        /// This value might be larger than the combined size of all partitions.
        /// </remarks>
        public double TargetSize { get; set; }

        /// <summary>
        /// Gets the symbol contract of the classification.
        /// </summary>
        public SymbolContract SymbolContract { get; set; }

        /// <summary>
        /// Initializes new container for a labeled data set.
        /// </summary>
        /// <param name="name">Data set name.</param>
        /// <param name="targetSize">Data set target size.</param>
        /// <param name="symbols">An instance of symbol contract.</param>
        public LabeledDataSet(string name, double targetSize, SymbolContract symbols)
        {
            // Values are stored as given, so a null name or symbol contract is accepted here and
            // only fails where it is later used.
            this.Name = name;
            this.TargetSize = targetSize;
            this.SymbolContract = symbols;
            _items = new List<Session>();
        }

        /// <summary>
        /// Adds a new label session to the container.
        /// </summary>
        /// <param name="session"></param>
        public void Add(Session session)
        {
            // Duplicates and null are not rejected; the same session can appear more than once.
            _items.Add(session);
        }

        /// <summary>
        /// Empties the container.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Enumerates label sets in the container.
        /// </summary>
        /// <returns>An enumerator for session sets.</returns>
        public IEnumerator<Session> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration forwards to the typed enumerator so both walk the same list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
