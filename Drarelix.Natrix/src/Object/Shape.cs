using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Broadcast level matching of shape dimensions
    /// </summary>
    public class ShapeBroadcast
    {
        /// <summary>
        /// Group with dimensions common to both as well as broadcast, must jump
        /// </summary>
        public int Left { get; private set; } = 1;

        /// <summary>
        /// Group broadcast from only a first shape
        /// </summary>
        public int Group1 { get; private set; } = 1;

        /// <summary>
        /// Inner group with dimensions common to both but not broadcast
        /// </summary>
        public int Middle { get; private set; } = 1;

        /// <summary>
        /// Group broadcast from only a second shape
        /// </summary>
        public int Group2 { get; private set; } = 1;

        /// <summary>
        /// Inner group with dimensions common to both but not broadcast, continuous printing
        /// </summary>
        public int Right { get; private set; } = 1;

        /// <summary>
        /// Create a new instance from two jubjective shapes
        /// </summary>
        /// <param name="a">First shape, GetSlot is calculated from it</param>
        /// <param name="b">Second shape</param>
        public ShapeBroadcast(Shape a, Shape b)
        {
            // Axes beyond a shape's count read as length 1, so shorter shapes broadcast from the
            // inner side.
            var count = Math.Max(a.Count, b.Count);

            int state = 0; //Dimension group
            bool matches = true; //Same axis lengths

            for (int i = 0; i < count; i++)
            {
                // Axes are walked inner to outer; each switch between matching and b-broadcast
                // runs moves to the next group.
                if (a[i] == b[i]) //Same size
                {
                    if (!matches)
                    {
                        state++;
                        matches = true;
                    }
                    StateSwitch(state, a[i]);
                }
                else if (b[i] == 1)
                {
                    if (matches)
                    {
                        state++;
                    }
                    matches = false;
                    StateSwitch(state, a[i]);
                }
                else
                {
                    // Only b may hold ones where a does not; any other mismatch cannot broadcast.
                    throw new ArgumentException($"Unable to broadcast shape {b} into {a}");
                }
            }
        }

        /// <summary>
        /// States past 4 are dropped silently, so shapes that alternate more than five groups lose
        /// axis lengths.
        /// </summary>
        public void StateSwitch(int state, int AxisLength)
        {

            switch (state)
            {
                case (0):
                    // State 0 is the innermost matching run, so it fills Right, then Group2,
                    // Middle, Group1 and Left outward.
                    Right *= AxisLength;
                    break;
                case (1):
                    Group2 *= AxisLength;
                    break;
                case (2):
                    Middle *= AxisLength;
                    break;
                case (3):
                    Group1 *= AxisLength;
                    break;
                case (4):
                    Left *= AxisLength;
                    break;
                default:
                    break;
            }
        }

        public override string ToString()
        {
            return $"<{Left},{Group1},{Middle},{Group2},{Right}>";
        }
    }

    /// <summary>
    /// Represents the shape of a multi-dimensional array
    /// </summary>
    public class Shape : IEnumerable<int>, IComparable
    {
        /// <summary>
        /// Inner list in reverse order, last items are most inner dimension
        /// </summary>
        private List<int> _items;

        public int this[int index]
        {
            get
            {
                // Negative indices count from the outermost axis; indices beyond Count read as
                // length 1.
                if (index < 0)
                {
                    index += _items.Count;
                }
                if (index >= _items.Count)
                {
                    return 1;
                }
                return _items[index];
                
            }
            set
            {
                if (index < 0)
                {
                    index += _items.Count;
                }
                if (index >= _items.Count)
                {
                    // Setting 1 past the end is a no-op, since missing axes already read as 1.
                    if(value == 1)
                    {
                        return;
                    }

                    // Gaps are padded with ones, so e.g. setting index 3 on a two-axis shape gives
                    // a count of 4.
                    while (_items.Count < index)
                    {
                        _items.Add(1);
                    }

                    _items.Add(value);
                }
                else
                {
                    _items[index] = value;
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
        public int Flat => _items.Count == 0 ? 0 : _items.Aggregate(1, (i, a) => i * a);


        /// <summary>
        /// Create an empty shape
        /// </summary>
        public Shape()
        {
            _items = new List<int>();
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        /// <param name="shape">Shape to clone</param>
        public Shape(Shape shape)
        {
            _items = new List<int>(shape._items);
        }

        /// <summary>
        /// Construct shape from Array
        /// </summary>
        public Shape(Array array)
        {
            _items = new List<int>(array.Rank);
            for (int i = 0; i < array.Rank; i++)
            {
                // Array lengths are read from the last rank first to fit the inner-first storage.
                _items.Add(array.GetLength(array.Rank - i - 1));
            }
        }

        /// <summary>
        /// Clone this Shape
        /// </summary>
        public Shape Clone() => new Shape(this);

        /// <summary>
        /// Permute the axes of this shape
        /// </summary>
        /// <param name="axes">The permutation axes</param>
        public void Permute(params int[] axes)
        {
            // Axes are given in outer-first order and reversed into storage; indices read through
            // the indexer, so out-of-range ones become 1.
            _items = axes.Reverse().Select(t => this[t]).ToList();
        }

        /// <summary>
        /// Define a dimension Shape[0] is the first index of an array [x1,y2,z3], otherwise Natrix shapes are [x3,y2,z1]
        /// </summary>
        /// <param name="values">Information on axis length</param>
        public Shape(params int[] values)
        {
            _items = new List<int>(values.Reverse());
        }

        /// <summary>
        /// Remove last 1 axes from shape, but keep at least one dimension
        /// </summary>
        public void Trim()
        {
            // Stops at one axis, so an all-ones shape trims to [1] rather than empty.
            while (_items.Count > 1 && _items.Last() == 1) //Intentonally keep rightmost dimension
            {
                _items.RemoveAt(_items.Count - 1);
            }
        }

        /// <summary>
        /// Remove an axis (dimension) from the shape
        /// </summary>
        /// <param name="axis">Inner axis to remove</param>
        /// <returns></returns>
        public int Remove(int axis)
        {
            // Removing a missing axis returns 1 and leaves the shape unchanged.
            if (axis >= _items.Count)
            {
                return 1;
            }
            var dim = _items[axis];
            _items.RemoveAt(axis);
            return dim;
        }

        /// <summary>
        /// Remove the outer-most axis from the shape
        /// </summary>
        /// <returns></returns>
        public int RemoveLast()
        {
            // Throws on an empty shape.
            var dim = _items.Last();
            _items.RemoveAt(_items.Count - 1);
            return dim;
        }

        /// <summary>
        /// Alias for AddInner(size)
        /// </summary>
        /// <param name="size">Shape to insert</param>
        public void Add(int size) => AddInner(size);

        /// <summary>
        /// Insert axis on inside of array, first index
        /// </summary>
        /// <param name="size">Shape to insert</param>
        public void AddInner(int size)
        {
            _items.Insert(0, size);
        }

        /// <summary>
        /// Insert axis on outside of array, append
        /// </summary>
        /// <param name="size">Shape to insert</param>
        public void AddOuter(int size)
        {
            _items.Add(size);
        }

        /// <summary>
        /// Insert axis on given axis
        /// </summary>
        /// <param name="index">Index to insert on</param>
        /// <param name="size">Shape to insert</param>
        public void Insert(int index, int size)
        {
            if (index >= _items.Count)
            {
                // Index past the end pads with ones before appending, like the indexer setter.
                while (_items.Count < index)
                {
                    _items.Add(1);
                }
                _items.Add(size);
            }
            else
            {
                _items.Insert(index, size);
            }
        }

        /// <summary>
        /// Bytes per access (step) in forward direction
        /// </summary>
        /// <param name="axis">Inner axis index</param>
        /// <returns>Length of single step</returns>
        public int GetStep(int axis)
        {
            if (axis >= 0)
            {
                // A non-negative axis gives the product of all inner axes below it; e.g. [3,2]
                // stored, GetStep(1) is 3.
                return GetStep(0, axis);
            }
            return GetStep(axis, 0);
        }

        /// <summary>
        /// Get step or slot between two dimension
        /// </summary>
        /// <param name="start">Inclusive start dimension</param>
        /// <param name="stop">Exlusive to dimension</param>
        /// <returns>Requested slot or step</returns>
        public int GetStep(int start, int stop)
        {
            int step = 1;
            // Reads through the indexer, so stop may go past Count and those axes count as 1.
            for (int i = start; i < stop; i++)
            {
                step *= this[i];
            }
            return step;
        }

        /// <summary>
        /// Bytes per access (step) in reverse direction
        /// </summary>
        /// <param name="axis">Inner axis index</param>
        /// <returns>Length of slot</returns>
        public int GetSlot(int axis)
        {
            // The product of all axes outside the given one.
            return GetStep(axis + 1, Count);
        }

        /// <summary>
        /// Overridden shape to string
        /// </summary>
        /// <param name="prefix">Print first</param>
        /// <param name="suffix">Print last</param>
        /// <param name="delimiter">Print between axis lengths</param>
        /// <returns>String representing the shape</returns>
        public string GetShapeString(string prefix = "[", string suffix = "]", string delimiter = ",")
        {
            var lst = new List<int>(_items);
            lst.Reverse();
            return prefix + string.Join(delimiter, lst) + suffix;
        }

        /// <summary>
        /// Shape equals another shape
        /// </summary>
        /// <param name="obj">Shape to compare with</param>
        /// <returns>True if axis lengths are equal</returns>
        public bool Equals(Shape obj)
        {
            // Equality is element by element, so trailing ones matter: [3] and [3,1] differ.
            return ReferenceEquals(this, obj) || (obj is not null && this.SequenceEqual(obj));
        }

        /// <summary>
        /// Create an empty multi-dimensional array of the given shape
        /// </summary>
        /// <param name="type">Type of the array</param>
        /// <returns></returns>
        public Array EmptyArray(Type type)
        {
            // Stored order is reversed back to the outer-first lengths that CreateInstance
            // expects.
            return Array.CreateInstance(type, this.Reverse().ToArray());
        }

        /// <summary>
        /// Translate a flat index to multi-dimensional index
        /// </summary>
        /// <param name="flatIndex">Index to translate</param>
        /// <returns>Inner to outer dimensions</returns>
        public int[] GetIndex(int flatIndex)
        {
            //https://stackoverflow.com/questions/2983049/multi-dimensional-array-index-and-flat-index-conversion-algorithm

            var index = new int[_items.Count];
            int remainder = flatIndex;
            for (int dim = 0; dim < index.Length; dim++)
            {
                // Output is outer axis first: each step divides by the inner volume below that
                // axis; e.g. shape 2x3, flat 4 gives [1,1].
                index[dim] = Math.DivRem(remainder, GetStep(index.Length - dim - 1), out remainder);
            }
            return index; //Np.unravel_index
        }

        /// <summary>
        /// Yield to all shape variants
        /// </summary>
        /// <returns>A collection of shape indices</returns>
        public IEnumerable<int[]> Indices()
        {
            var length = this.Flat;
            for (int i = 0; i < length; i++)
            {
                yield return GetIndex(i);
            }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Shape);
        }

        public override int GetHashCode()
        {
            // XOR of the axis lengths ignores order, so permuted shapes share a hash; that is
            // allowed since equal shapes still hash equal.
            return this.Aggregate(0, (a, b) => a ^ b.GetHashCode());
        }


        public static bool operator ==(Shape x, Shape y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x is null)
            {
                return false;
            }
            return x.Equals(y);
        }

        public static bool operator !=(Shape x, Shape y)
        {
            if (ReferenceEquals(x, y))
            {
                return false;
            }
            if (x is null)
            {
                return true;
            }
            return !x.Equals(y);
        }

        /// <summary>
        /// Try to parse a shape from a string
        /// </summary>
        /// <param name="str">Parsble shaep string, javascript or natrix format</param>
        /// <param name="result">Parsed shape object set only upon success</param>
        /// <returns>True if string could be parsed</returns>
        public static bool TryParse(string str, out Shape? result)
        {
            result = default;
            str = str?.Trim();
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            var last = str.Last();

            // Input must be wrapped in brackets or parentheses, or begin and end with a digit.
            if ((str[0] == '(' && last == ')') || (str[0] == '[' && last == ']'))  //If it was within parenthesises or brackets
            {
                str = str[1..^1]; //trim first and last char
            }
            else if (!char.IsDigit(str[0]) || !char.IsDigit(last))
            {
                return false;
            }

            // "2x3", "2*3", "2, 3" and "(2 3)" all give the same shape.
            var delimiters = new[] { ',', 'x', '*', ' ' };
            var numbers = new List<int>();
            foreach (var t in str.Split(delimiters, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!int.TryParse(t, out var dim))
                {
                    result = null;
                    return false;
                }
                // Zero axes are rejected; negative values pass.
                if (dim == 0)
                {
                    return false;
                }
                numbers.Add(dim);
            }
            // The numbers are listed outer-first, as written, and the constructor reverses them.
            result = new Shape(numbers.ToArray());
            return true;
        }

        /// <summary>
        /// The same axes as a <see cref="Brirotra.Shape"/> (unnamed dimensions)
        /// </summary>
        public static implicit operator Brirotra.Shape(Shape shape) =>
            shape is null ? null : new Brirotra.Shape(Enumerable.Reverse(shape._items).ToArray());

        /// <summary>
        /// The axis lengths of a <see cref="Brirotra.Shape"/>; names are dropped
        /// </summary>
        public static implicit operator Shape(Brirotra.Shape shape) =>
            shape is null ? null : new Shape(shape.Reverse().Select(d => d.Size).ToArray());

        public static implicit operator Shape(string str)
        {
            if (!TryParse(str, out var parsed))
            {
                // A cast from an unparsable string, including null, throws.
                throw new FormatException("Unable to parse shape '" + str);
            };
            return parsed;
        }

        public IEnumerator<int> GetEnumerator()
            => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _items.GetEnumerator();

        public override string ToString()
        {
            return GetShapeString();
        }

        public int CompareTo(object compare)
        {
            var shape = compare as Shape;
            if(shape is null)
            {
                // Non-shapes and null sort before any shape; otherwise shapes order by element
                // count only, so different shapes can compare equal.
                return -1;
            }
            return Flat.CompareTo(shape.Flat);
        }
    }
}
