/*
 * Wraps an array as a read-only list. Every member is an explicit interface implementation that
 * forwards to the wrapped array, so reads, Contains, IndexOf and CopyTo behave exactly as the
 * array's own. The constructor keeps the reference it is given, so later writes to that array show
 * through the wrapper.
 */
using System.Collections;
using System.Collections.Generic;

namespace Drarelix.Viper
{
	internal sealed class ArrayEnumerable<T> : IReadOnlyList<T>, IList<T>
	{
		private readonly T[] _items;

		public ArrayEnumerable(T[] items)
        {
			_items = items;
		}

		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

		IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();


		// IReadOnlyList<T>

		int IReadOnlyCollection<T>.Count => _items.Length;
		T IReadOnlyList<T>.this[int index] => _items[index];


		// IList<T> (incl. ICollection<T>)

		int ICollection<T>.Count => _items.Length;
		/// <summary>
		/// IsReadOnly reports true to match the mutating members below; Add, Clear, Remove, Insert,
		/// RemoveAt and the indexer setter all throw NotSupportedException.
		/// </summary>
		bool ICollection<T>.IsReadOnly => true;

		void ICollection<T>.Add(T item) => throw new System.NotSupportedException();
		void ICollection<T>.Clear() => throw new System.NotSupportedException();
		
		bool ICollection<T>.Contains(T item) => ((IList<T>)_items).Contains(item);
		
		void ICollection<T>.CopyTo(T[] array, int arrayIndex) => ((IList<T>)_items).CopyTo(array, arrayIndex);

		bool ICollection<T>.Remove(T item) => throw new System.NotSupportedException();
		
		T IList<T>.this[int index] { get => _items[index]; set => throw new System.NotSupportedException(); }

		int IList<T>.IndexOf(T item) => ((IList<T>)_items).IndexOf(item);

		void IList<T>.Insert(int index, T item) => throw new System.NotSupportedException();
		
		void IList<T>.RemoveAt(int index) => throw new System.NotSupportedException();
	}
}
