/*
 * Extension methods that treat any .NET Array as an n-dimensional tensor: reshaping, axis
 * permutation and mirroring, element-wise arithmetic and math, type conversion, equality, hashing
 * and splitting. A Shape built from the array drives most of them. Its dimension order is the
 * reverse of the .NET one, which is why lengths are reversed before Array.CreateInstance and axis
 * numbers are flipped with Count - axis - 1. Arithmetic goes through Zip for array operands and
 * through Map for scalars and functions. Both evaluate with dynamic and convert each result back
 * to the input's element type. Methods that return arrays build new ones rather than writing into
 * the input.
 */
using System;
using System.Linq;
using Drarelix.Natrix.Object;
using System.Numerics;

namespace Drarelix.Natrix.Utils
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Appends a length-1 dimension through Shape.AddInner and copies the raw bytes, so element
        /// order is unchanged. Buffer.BlockCopy accepts only arrays of primitive types, and the
        /// byte count is Length times the element size from ByteSize.
        /// </summary>
        public static Array AddInnerDim(this Array input)
        {
            var shape = new Shape(input);
            shape.AddInner(1);
            var elementType = input.GetType().GetElementType();
            var itemSize = elementType.ConvertToValueType().ByteSize();
            var data = Array.CreateInstance(elementType, shape.Reverse().ToArray());
            Buffer.BlockCopy(input, 0, data, 0, input.Length * itemSize);
            return data;
        }

        /// <summary>
        /// Uses the same byte copy as AddInnerDim, but the length-1 dimension is added at the
        /// Shape's outer end.
        /// </summary>
        public static Array AddOuterDim(this Array input)
        {
            var shape = new Shape(input);
            shape.AddOuter(1);
            var elementType = input.GetType().GetElementType();
            var itemSize = elementType.ConvertToValueType().ByteSize();
            var data = Array.CreateInstance(elementType, shape.Reverse().ToArray());
            Buffer.BlockCopy(input, 0, data, 0, input.Length * itemSize);
            return data;
        }

        /// <summary>
        /// Reinterprets the same row-major data under a new Shape, and the element count must match
        /// exactly: 6 elements fit 2x3 or 3x2, but 4x2 throws.
        /// </summary>
        public static Array Reshape(this Array input, Shape shape)
        {
            if (input.Length != shape.Flat)
            {
                throw new ArgumentException();
            }
            var elementType = input.GetType().GetElementType();
            var itemSize = elementType.ConvertToValueType().ByteSize();
            var data = Array.CreateInstance(elementType, shape.Reverse().ToArray());
            Buffer.BlockCopy(input, 0, data, 0, input.Length * itemSize);
            return data;
        }

        /// <summary>
        /// Swaps two axes given in Shape order. The identity permutation is built reversed (rank 3
        /// gives [2,1,0]) to match Transpose's axis convention. For example, rank 2 SwapAxis(0,1)
        /// turns [1,0] into [0,1], which Transpose treats as swapping rows and columns.
        /// </summary>
        public static Array SwapAxis(this Array input, int axisA, int axisB)
        {
            var axes = Enumerable.Range(0, input.Rank).Reverse().ToArray();
            (axes[axisA], axes[axisB]) = (axes[axisB], axes[axisA]);
            return Transpose(input, axes);
        }

        public static Drarelix.Natrix.Object.ValueType GetValueType(this Array array)
        {
            return array.GetType().GetElementType().ConvertToValueType();
        }

        /// <summary>
        /// For element-wise array arithmetic, dynamic picks the operator of the runtime element
        /// type, so int arrays use integer division (7/2 gives 3).
        /// </summary>
        public static Array Div(this Array a, Array b)
        {
            return Zip(a, b, (g, v) => (dynamic)g / (dynamic)v);
        }

        public static Array Mul(this Array a, Array b)
        {
            return Zip(a, b, (g, v) => (dynamic)g * (dynamic)v);
        }

        public static Array Add(this Array a, Array b)
        {
            return Zip(a, b, (g, v) => (dynamic)g + (dynamic)v);
        }

        public static Array Sub(this Array a, Array b)
        {
            return Zip(a, b, (g, v) => (dynamic)g - (dynamic)v);
        }

        /// <summary>
        /// Scalar arithmetic promotes each element to double, and Map then converts back. On an int
        /// array 7/2.0 is 3.5, which Convert.ChangeType to int rounds half to even, giving 4.
        /// </summary>
        public static Array Div(this Array a, double b)
        {
            return Map(a, (i) => (dynamic)i / b);
        }

        public static Array Mul(this Array a, double b)
        {
            return Map(a, (i) => (dynamic)i * b);
        }

        public static Array Add(this Array a, double b)
        {
            return Map(a, (i) => (dynamic)i + b);
        }

        public static Array Sub(this Array a, double b)
        {
            return Map(a, (i) => (dynamic)i - b);
        }

        /// <summary>
        /// Math functions return double, so for arrays of any other element type the result is
        /// converted back to that type.
        /// </summary>
        public static Array Sqrt(this Array a)
        {
            return Map(a, (x) => Math.Sqrt((dynamic)x));
        }

        public static Array Abs(this Array a)
        {
            return Map(a, (x) => Math.Abs((dynamic)x));
        }

        public static Array Exp(this Array a)
        {
            return Map(a, (x) => Math.Exp((dynamic)x));
        }

        public static Array Log(this Array a, double newBase)
        {
            return Map(a, (x) => Math.Log((dynamic)x, newBase));
        }

        public static Array Pow(this Array a, double y)
        {
            return Map(a, (x) => Math.Pow((dynamic)x, y));
        }

        public static Array Log(this Array a)
        {
            return Map(a, (x) => Math.Log((dynamic)x));
        }

        /// <summary>
        /// Applies map pairwise, walking a by flat position. The length of b must divide the length
        /// of a: 6 and 3 pass, 6 and 4 throw, and an empty b throws DivideByZeroException from the
        /// modulo. The element types must be identical, so an int array cannot be combined with a
        /// double array. Each result is converted to a's element type and written at a's index, so
        /// the output has a's shape.
        /// </summary>
        public static Array Zip(this Array a, Array b, Func<object, object, object> map)
        {
            var tA = a.GetType().GetElementType();
            var shapeA = new Shape(a);
            var tB = b.GetType().GetElementType();
            var shapeB = new Shape(b);
            if (shapeA.Flat % shapeB.Flat != 0)
            {
                throw new ArgumentException($"Length of B {shapeB.Flat} must divide {shapeA.Flat}.");
            }
            if (tA != tB)
            {
                throw new ArgumentException($"Type A ({tA.Name}) and type B ({tB.Name}) must match.");
            }
            var array = shapeA.EmptyArray(tA);
            for (var i = 0; i < a.Length; i++)
            {
                var index = shapeA.GetIndex(i);
                dynamic x = a.GetValue(index);
                dynamic y = b.GetValue(shapeB.GetIndex(i));
                var val = Convert.ChangeType(map(x, y), tA);
                array.SetValue(val, index);
            }
            return array;
        }

        /// <summary>
        /// Wraps the value-only function into the index-aware overload.
        /// </summary>
        public static Array Map(this Array input, Func<object, object> map)
        {
            return Map(input, (i, x) => map(x));
        }

        /// <summary>
        /// Visits every index the Shape yields and passes the index array and value to map. Each
        /// converted result is stored at the same index of a new array with the same element type.
        /// </summary>
        public static Array Map(this Array input, Func<int[], object, object> map)
        {
            var tA = input.GetType().GetElementType();
            var shape = new Shape(input);
            var array = shape.EmptyArray(tA);
            foreach (var index in shape.Indices())
            {
                dynamic x = input.GetValue(index);
                var val = Convert.ChangeType(map(index, x), tA);
                array.SetValue(val, index);
            }
            return array;
        }

        /// <summary>
        /// Arrays are equal when their lengths, shapes and every element compare equal by
        /// object.Equals. Boxed values of different types, such as int 1 and long 1, are unequal.
        /// </summary>
        public static bool ElementEquals(this Array input, Array other)
        {
            if (input.Length != other.Length)
            {
                return false;
            }
            var shapeA = new Shape(input);
            var shapeB = new Shape(other);
            if (!shapeA.Equals(shapeB))
            {
                return false;
            }
            foreach (var index in shapeA.Indices())
            {
                var a = input.GetValue(index);
                var b = other.GetValue(index);
                if (!a.Equals(b))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Combines element hashes in index order with the 17/31 scheme, so equal content in equal
        /// order gives the same hash. The arithmetic wraps on overflow in the default unchecked
        /// context.
        /// </summary>
        public static int GetContentHashCode(this Array input)
        {
            var shape = new Shape(input);
            var hashCode = 17;
            foreach (var index in shape.Indices())
            {
                var data = input.GetValue(index);
                hashCode = hashCode * 31 + data.GetHashCode();
            }
            return hashCode;
        }

        /// <summary>
        /// The optional map runs before Convert.ChangeType, so it can turn values into something
        /// convertible to newType. Without it, values must convert directly.
        /// </summary>
        public static Array ChangeType(this Array input, Type newType, Func<object, object> map = null)
        {
            var shape = new Shape(input);
            var array = shape.EmptyArray(newType);
            foreach (var index in shape.Indices())
            {
                var value = input.GetValue(index);
                if (map != null)
                {
                    value = map(value);
                }
                array.SetValue(Convert.ChangeType(value, newType), index);
            }
            return array;
        }

        /// <summary>
        /// Equivalent to ChangeType to float without a map.
        /// </summary>
        public static Array CastToFloat(this Array input)
        {
            Type newType = typeof(float);
            var shape = new Shape(input);
            var array = shape.EmptyArray(newType);
            foreach (var index in shape.Indices())
            {
                var value = input.GetValue(index);
                array.SetValue(Convert.ChangeType(value, newType), index);
            }
            return array;
        }

        /// <summary>
        /// The output shape is the input Shape permuted by axes. Each flat position is decoded into
        /// an input index. Output component k takes input component axes.Length - axes[k] - 1,
        /// which converts Shape-order axis numbers to .NET positions. For rank 2 with axes [0,1],
        /// the element at (i,j) goes to (j,i).
        /// </summary>
        public static Array Transpose(this Array input, params int[] axes)
        {
            var shapeInput = new Shape(input);
            var shapeOutput = new Shape(input);
            shapeOutput.Permute(axes);
            var elementType = input.GetType().GetElementType();
            var result = shapeOutput.EmptyArray(elementType);

            for (var index = 0; index < result.Length; index++)
            {
                var index_input = shapeInput.GetIndex(index);
                var value = input.GetValue(index_input);
                var axesValues = axes.Select(x => index_input[axes.Length - x - 1]).ToArray();
                result.SetValue(value, axesValues);
            }
            return result;
        }

        public static Array Mirror(this Array input, int axis)
        {
            var shape = new Shape(input);
            var elementType = input.GetType().GetElementType();
            var result = shape.EmptyArray(elementType);
            // The axis argument is in Shape order, and this converts it to the position in the
            // .NET index array.
            var axis_actual = shape.Count - axis - 1;
            for (var index=0; index < result.Length; index++) 
            {
                var index_input = shape.GetIndex(index);
                var value = input.GetValue(index_input);
                // Done after the read so the same index array can be reused for the write. Along
                // an axis of length 4, positions 0..3 map to 3..0.
                index_input[axis_actual] = shape[axis] - index_input[axis_actual] - 1;
                result.SetValue(value, index_input);
            }
            return result;
        }

        /// <summary>
        /// Axis 0 in Shape order is the last .NET dimension, which is the one divided here. A null
        /// source returns null.
        /// </summary>
        public static Array[] Split(this Array src, int axis, int count)
        {
            if (src is null)
                return null;
            if (axis != 0)
            {
                throw new NotImplementedException("Only axis 0 is implemented.");
            }
            var dimensions = new int[src.Rank];
            for (var i = 0; i < src.Rank; i++)
            {
                dimensions[i] = src.GetLength(i);
            }
            // This is integer division: with 6 columns and count 4, each piece gets 1 column and
            // the last 2 columns are not copied. A count of 0 throws DivideByZeroException.
            dimensions[dimensions.Length - 1] = dimensions[dimensions.Length - 1] / count;
            var elementType = src.GetType().GetElementType();
            var dstArrays = new Array[count];
            for (var i = 0; i < count; i++)
            {
                dstArrays[i] = Array.CreateInstance(elementType, dimensions);
            }

            var length = src.Length / count;
            for (var i = 0; i < count; ++i)
            {
                var dst = dstArrays[i];
                // For rank 2, piece i takes columns i*width through i*width+width-1 of every row.
                // A 2x6 source split in 3 gives 2x2 pieces, with piece 1 holding columns 2 and 3.
                if (src.Rank == 2)
                {
                    for (var j = 0; j < dimensions[1]; ++j)
                    {
                        for (var k = 0; k < dimensions[0]; ++k)
                        {
                            var value = src.GetValue(k, j + i * dimensions[1]);
                            dst.SetValue(value, k, j);
                        }
                    }
                }
                else if (src.Rank == 1)
                {
                    // For rank 1 the pieces are consecutive runs of src.Length / count elements.
                    Array.Copy(src, i * length, dst, 0, length);
                }
                else
                {
                    // Higher ranks throw here, after the destination arrays have already been
                    // allocated.
                    throw new ArgumentException();
                }
            }
            return dstArrays;
        }
    }
}
