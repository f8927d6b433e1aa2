using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Brirotra
{
    /// <summary>
    /// Represents the shape of a multi-dimensional array: its axes, innermost first
    /// </summary>
    public partial class Shape : IEnumerable<Dimension>
    {
        /// <summary>
        /// Inner list in reverse order, last items are most inner dimension
        /// </summary>
        private List<Dimension> _items;

        /// <summary>
        /// Axis by inner index; negative indices count from the outermost axis, indices beyond
        /// Count read as <see cref="Dimension.Identity"/>
        /// </summary>
        public Dimension this[int index]
        {
            get
            {
                if (index < 0)
                {
                    index += _items.Count;
                }
                return index >= _items.Count ? Dimension.Identity : _items[index];
            }
            set
            {
                if (index < 0)
                {
                    index += _items.Count;
                }
                if (index < _items.Count)
                {
                    _items[index] = value;
                }
                else if (value.Size != 1)
                {
                    // Gaps are padded with ones, since missing axes already read as 1.
                    Insert(index, value);
                }
            }
        }

        /// <summary>
        /// The number of dimensions
        /// </summary>
        public int Count => _items.Count;

        /// <summary>
        /// Total number of elements, 0 for empty
        /// </summary>
        public int Flat => _items.Count == 0 ? 0 : _items.Aggregate(1, (i, a) => i * a.Size);

        /// <summary>
        /// One unnamed axis holding all elements
        /// </summary>
        public Dimension FlatDimension => new Dimension(Flat);

        /// <summary>
        /// Create an empty shape
        /// </summary>
        public Shape()
        {
            _items = new List<Dimension>();
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="shape">Shape to clone</param>
        public Shape(Shape shape)
        {
            _items = new List<Dimension>(shape._items);
        }

        /// <summary>
        /// The shape of an array
        /// </summary>
        public Shape(Array array)
        {
            // Array lengths are read from the last rank first to fit the inner-first storage.
            _items = Enumerable.Range(0, array.Rank).Select(i => new Dimension(array.GetLength(array.Rank - i - 1))).ToList();
        }

        /// <summary>
        /// Define a shape from axis lengths, written outermost first as in [x1,y2,z3]
        /// </summary>
        public Shape(params int[] values) : this(values.Select(v => new Dimension(v)))
        {
        }

        /// <summary>
        /// Define a shape from axes, written outermost first
        /// </summary>
        public Shape(params Dimension[] dimensions) : this((IEnumerable<Dimension>)dimensions)
        {
        }

        /// <summary>
        /// Define a shape from axes, written outermost first
        /// </summary>
        public Shape(IEnumerable<Dimension> dimensions)
        {
            _items = dimensions.Reverse().ToList();
        }

        /// <summary>
        /// A one-axis shape from its length, name and index names
        /// </summary>
        public static Shape FromTuple((int Size, string Name, IEnumerable<string> IndexNames) dimension) =>
            new Shape(new Dimension(dimension.Size, dimension.Name, dimension.IndexNames?.ToImmutableList()));

        /// <summary>
        /// Clone this Shape
        /// </summary>
        public Shape Clone() => new Shape(this);

        /// <summary>
        /// A copy of this shape with its axes permuted
        /// </summary>
        /// <param name="axes">For each new axis, outermost first, the inner index of the old axis</param>
        public Shape Permute(params int[] axes) => new Shape { _items = axes.Reverse().Select(t => this[t]).ToList() };

        /// <summary>
        /// Remove outer axes of length 1, but keep at least one dimension
        /// </summary>
        public void Trim()
        {
            while (_items.Count > 1 && _items[^1].Size == 1)
            {
                _items.RemoveAt(_items.Count - 1);
            }
        }

        /// <summary>
        /// Remove the outer-most axis from the shape
        /// </summary>
        public Dimension RemoveLast()
        {
            var dim = _items[^1];
            _items.RemoveAt(_items.Count - 1);
            return dim;
        }

        /// <summary>
        /// Alias for AddInner(size), so a collection initializer lists axes outermost first
        /// </summary>
        public void Add(Dimension dimension) => AddInner(dimension);

        /// <summary>
        /// Insert axis on inside of array, first index
        /// </summary>
        public void AddInner(Dimension dimension) => _items.Insert(0, dimension);

        /// <summary>
        /// Insert axis on outside of array, append
        /// </summary>
        public void AddOuter(Dimension dimension) => _items.Add(dimension);

        /// <summary>
        /// Insert axis at the given inner index; past the end the gap is padded with ones
        /// </summary>
        public void Insert(int index, Dimension dimension)
        {
            while (_items.Count < index)
            {
                _items.Add(Dimension.Identity);
            }
            _items.Insert(index, dimension);
        }

        /// <summary>
        /// The shape as text, outermost axis first
        /// </summary>
        public string GetShapeString(string prefix = "[", string suffix = "]", string delimiter = ",") =>
            prefix + string.Join(delimiter, _items.AsEnumerable().Reverse().Select(d => d.Size)) + suffix;

        /// <summary>
        /// Create an empty multi-dimensional array of the given shape
        /// </summary>
        public Array EmptyArray(Type type) => Array.CreateInstance(type, _items.AsEnumerable().Reverse().Select(d => d.Size).ToArray());

        /// <summary>
        /// Translate a flat index to a multi-dimensional index, outermost axis first
        /// </summary>
        public int[] GetIndex(int flatIndex)
        {
            var index = new int[_items.Count];
            var remainder = flatIndex;
            for (int dim = 0; dim < index.Length; dim++)
            {
                var step = _items.Take(index.Length - dim - 1).Aggregate(1, (s, d) => s * d.Size);
                index[dim] = Math.DivRem(remainder, step, out remainder);
            }
            return index;
        }

        /// <summary>
        /// Yield all multi-dimensional indices in flat order
        /// </summary>
        public IEnumerable<int[]> Indices()
        {
            var length = Flat;
            for (int i = 0; i < length; i++)
            {
                yield return GetIndex(i);
            }
        }

        /// <summary>
        /// Shapes are equal when their axis lengths are, trailing ones included
        /// </summary>
        public bool Equals(Shape obj) => ReferenceEquals(this, obj) || (obj is not null && _items.SequenceEqual(obj._items));

        public override bool Equals(object obj) => Equals(obj as Shape);

        public override int GetHashCode() => _items.Aggregate(0, (a, b) => a ^ b.GetHashCode());

        public static bool operator ==(Shape x, Shape y) => x is null ? y is null : x.Equals(y);

        public static bool operator !=(Shape x, Shape y) => !(x == y);

        /// <summary>
        /// Try to parse a shape such as "[2,3]", "(2 3)", "2x3" or "2*3"
        /// </summary>
        /// <param name="str">Shape string, outermost axis first</param>
        /// <param name="result">Parsed shape object set only upon success</param>
        /// <returns>True if string could be parsed</returns>
        public static bool TryParse(string str, out Shape result)
        {
            result = null;
            str = str?.Trim();
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }
            if ((str[0] == '(' && str[^1] == ')') || (str[0] == '[' && str[^1] == ']'))
            {
                str = str[1..^1];
            }
            else if (!char.IsDigit(str[0]) || !char.IsDigit(str[^1]))
            {
                return false;
            }
            var numbers = new List<int>();
            foreach (var t in str.Split(new[] { ',', 'x', '*', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Zero axes are rejected.
                if (!int.TryParse(t, out var dim) || dim == 0)
                {
                    return false;
                }
                numbers.Add(dim);
            }
            result = new Shape(numbers.ToArray());
            return true;
        }

        public static implicit operator Shape(string str) =>
            TryParse(str, out var parsed) ? parsed : throw new FormatException("Unable to parse shape '" + str + "'");

        public IEnumerator<Dimension> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        public override string ToString() => GetShapeString();
    }
}
