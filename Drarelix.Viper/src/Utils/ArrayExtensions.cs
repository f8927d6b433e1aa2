/*
 * Extension methods on System.Array for element-wise arithmetic, reshaping, axis permutation,
 * mirroring, splitting, type conversion, equality and hashing. Most of them build a Shape from the
 * input, allocate an empty result of the wanted element type through Shape.EmptyArray, then walk
 * every index and read and write values as dynamic. Results are turned back into the element type
 * with Convert.ChangeType. The arithmetic helpers all go through Zip (two arrays) or Map (an array
 * and a scalar). Reshape and AddOuterDim copy raw bytes instead.
 */
using System;
using System.Linq;
using Brirotra;
using Drarelix.Viper.Object;
namespace Drarelix.Viper.Utils;
public static class ArrayExtensions
{
    public static Array AddOuterDim(this Array input)
    {
        Shape shape = new (input);
        shape.AddOuter(Dimension.Identity);

        Type type = input.GetType().GetElementType();
        int blockSize = type.ConvertToValueType().ByteSize();
        Array result = shape.EmptyArray(type);
        // The bytes are copied in flat order, so each element keeps its linear position.
        // Buffer.BlockCopy only accepts arrays of primitive element types.
        System.Buffer.BlockCopy(input, 0, result, 0, input.Length * blockSize);
        return result;
    }
    public static Array Reshape(this Array input, Shape shape)
    {
        // The element count must stay the same: 6 elements reshape to 2x3, but asking for 4x2
        // throws.
        if (input.Length != shape.Flat)
        {
            throw new ArgumentException();
        }
        Type type = input.GetType().GetElementType();
        int blockSize = type.ConvertToValueType().ByteSize();
        Array result = shape.EmptyArray(type);
        System.Buffer.BlockCopy(input, 0, result, 0, input.Length * blockSize);
        return result;
    }
    public static Array SwapAxis(this Array input, int axisA, int axisB)
    {
        // Axes start as a reversed range, e.g. rank 3 gives [2,1,0]; swapping positions 0 and 2
        // gives [0,1,2], which is then passed to Transpose.
        int[] axes = Enumerable.Range(0, input.Rank).Reverse().ToArray();
        (axes[axisA], axes[axisB]) = (axes[axisB], axes[axisA]);
        return input.Transpose(axes);
    }
    public static ImValueType GetValueType(this Array array) => array.GetType().GetElementType().ConvertToValueType();
    /// <summary>
    /// Element types must match and B's flat length must divide A's. Lengths 6 and 3 pass; 6 and 4
    /// throw.
    /// </summary>
    public static Array Div(this Array a, Array b) => a.Zip(b, (x, y) => x / y);
    public static Array Mul(this Array a, Array b) => a.Zip(b, (x, y) => x * y);
    public static Array Add(this Array a, Array b) => a.Zip(b, (x, y) => x + y);
    public static Array Sub(this Array a, Array b) => a.Zip(b, (x, y) => x - y);
    /// <summary>
    /// Each result is converted back to the array's element type. For an int array, Convert rounds
    /// to nearest with ties to even, so 5 / 2.0 becomes 2 and 7 / 2.0 becomes 4.
    /// </summary>
    public static Array Div(this Array a, double b) => a.Map(i => i / b);
    public static Array Mul(this Array a, double b) => a.Map(i => i * b);
    public static Array Add(this Array a, double b) => a.Map(i => i + b);
    public static Array Sub(this Array a, double b) => a.Map(i => i - b);
    public static Array Sqrt(this Array a) => a.Map(x => Math.Sqrt(x));
    public static Array Abs(this Array a) => a.Map(x => Math.Abs(x));
    public static Array Exp(this Array a) => a.Map(x => Math.Exp(x));
    public static Array Log(this Array a, double newBase) => a.Map(x => Math.Log(x, newBase));
    public static Array Pow(this Array a, double y) => a.Map(x => Math.Pow(x, y));
    public static Array Log(this Array a) => a.Map(x => Math.Log(x));
    public static Array Zip(this Array a, Array b, Func<dynamic, dynamic, dynamic> map)
    {
        Type type = a.GetType().GetElementType();
        Shape shape = new Shape(a);
        Type typeB = b.GetType().GetElementType();
        Shape shapeB = new Shape(b);
        if (shape.Flat % shapeB.Flat != 0)
        {
            throw new ArgumentException($"Length of B {shapeB.Flat} must divide {shape.Flat}.");
        }
        if (type != typeB)
        {
            throw new ArgumentException($"Type A ({type.Name}) and type B ({typeB.Name}) must match.");
        }
        Array result = shape.EmptyArray(type);
        for (int j = 0; j < a.Length; j++)
        {
            int[] index = shape.GetIndex(j);
            dynamic aVal = a.GetValue(index);
            // Each flat position j of A is paired with B's element at shapeB.GetIndex(j).
            dynamic bVal = b.GetValue(shapeB.GetIndex(j));
            dynamic mapped = map(aVal, bVal);
            // Integer arrays lose fractions here, the same way as the scalar helpers.
            dynamic mappedToA = Convert.ChangeType(mapped, type);
            result.SetValue(mappedToA, index);
        }
        return result;

    }
    public static Array Map(this Array input, Func<dynamic, dynamic> map)
    {
        // Adapts an index-free delegate to the indexed overload, which does the actual traversal.
        return input.Map((int[] i, dynamic x) => map(x));
    }
    public static Array Map(this Array input, Func<int[], dynamic, dynamic> map)
    {
        Type type = input.GetType().GetElementType();
        Shape shape = new Shape(input);
        Array output = shape.EmptyArray(type);
        foreach (int[] index in shape.Indices())
        {
            dynamic inputVal = input.GetValue(index);
            dynamic resultVal = map(index, inputVal);
            output.SetValue(Convert.ChangeType(resultVal, type), index);
        }
        return output;
    }
    public static bool ElementEquals(this Array input, Array other)
    {
        // Comparing lengths first skips building Shapes when the counts already differ.
        if (input.Length != other.Length) { return false; }
        Shape shape = new Shape(input);
        Shape otherShape = new Shape(other);
        if (!shape.Equals(otherShape)) { return false; }
        foreach (int[] index in shape.Indices())
        {
            dynamic value = input.GetValue(index);
            dynamic otherValue = other.GetValue(index);
            if (!value.Equals(otherValue))
            {
                return false;
            }
        }
        return true;

    }
    public static int GetContentHashCode(this Array input)
    {
        Shape shape = new Shape(input);
        // The hash depends on element order. Elements with hashes 1 then 2 give (17*31+1)*31+2 =
        // 16370.
        int hash = 17;
        foreach (int[] index in shape.Indices())
        {
            dynamic value = input.GetValue(index);
            hash = (hash * 31) + value.GetHashCode();

        }
        return hash;
    }

    public static Array ChangeType(this Array input, Type newType, Func<dynamic, dynamic> map = null)
    {
        Shape shape = new Shape(input);
        Array output = shape.EmptyArray(newType);
        foreach (int[] index in shape.Indices())
        {
            dynamic value = input.GetValue(index);
            if (map != null)
            {
                // The optional map runs before conversion, so it sees the source element's value.
                value = map(value);
            }
            output.SetValue(Convert.ChangeType(value, newType), index);
        }
        return output;
    }
    public static Array CastToFloat(this Array input)
    {
        Type type = typeof(float);
        Shape shape = new Shape(input);
        Array output = shape.EmptyArray(type);
        foreach (int[] index in shape.Indices())
        {
            dynamic value = input.GetValue(index);
            // Every element goes through Convert.ChangeType to float, so it must be convertible or
            // the call throws.
            output.SetValue(Convert.ChangeType(value, type), index);
        }
        return output;
    }
    public static Array Transpose(this Array input, params int[] axes)
    {
        Shape shape = new Shape(input);
        Shape permuted = shape.Permute(axes);
        Type type = input.GetType().GetElementType();
        Array output = permuted.EmptyArray(type);
        // The output has the same element count as the input, so one flat index covers both.
        for (int i = 0; i < output.Length; i++)
        {
            int[] index = shape.GetIndex(i);
            dynamic value = input.GetValue(index);
            // Axes are read counting from the last index position. For rank 2 with axes [0,1],
            // index [a,b] is written to [b,a]. SwapAxis relies on this reversed numbering.
            int[] outputIndex = axes.Select(x => index[axes.Length - x - 1]).ToArray();
            output.SetValue(value, outputIndex);
        }
        return output;

    }
    public static Array Mirror(this Array input, int axis)
    {
        Shape shape = new Shape(input);
        Type type = input.GetType().GetElementType();
        Array output = shape.EmptyArray(type);
        // The axis is counted from the end of the index array. With three dimensions, axis 0 flips
        // index position 2.
        int count = shape.Count - axis - 1;
        for (int i = 0; i < output.Length; i++)
        {
            int[] index = shape.GetIndex(i);
            dynamic value = input.GetValue(index);
            // Position p on the flipped axis becomes extent minus p minus one. With an extent of
            // 4, 0 swaps with 3 and 1 swaps with 2.
            index[count] = (int)shape[axis] - index[count] - 1;
            output.SetValue(value, index);
        }
        return output;
    }
    public static Array[] Split(this Array src, int axis, int count)
    {
        // A null source gives null instead of an exception. Only axis 0 is accepted.
        if (src == null) { return null; }
        if (axis != 0) { throw new NotImplementedException("Only axis 0 is implemented."); }
        int[] dstShape = new int[src.Rank];
        for (int i = 0; i < src.Rank; i++) { dstShape[i] = src.GetLength(i); }
        // Integer division drops any remainder. A last dimension of 10 split 3 ways gives pieces
        // of 3, and one slice is never copied.
        dstShape[dstShape.Length - 1] /= count;
        Type type = src.GetType().GetElementType();
        Array[] dsts = new Array[count];
        for (int i = 0; i < count; i++) { dsts[i] = Array.CreateInstance(type, dstShape); }
        int dstLen = src.Length / count;
        for (int i = 0; i < count; i++)
        {
            Array dst = dsts[i];
            if (src.Rank == 2)
            {
                // Piece i takes the second-index range from i*w to (i+1)*w, where w is the piece
                // width, and keeps every first index.
                for (int y = 0; y < dstShape[1]; y++)
                {
                    for (int x = 0; x < dstShape[0]; x++)
                    {
                        var val = src.GetValue(x, y + (i * dstShape[1]));
                        dst.SetValue(val, x, y);
                    }
                }
                continue;
            }
            if (src.Rank == 1)
            {
                // A one-dimensional source is copied in contiguous runs of src.Length / count
                // elements.
                Array.Copy(src, i * dstLen, dst, 0, dstLen);
                continue;
            }
            // Sources of any other rank throw here, after the destination arrays have already been
            // allocated.
            throw new ArgumentException();
        }
        return dsts;
    }
}
