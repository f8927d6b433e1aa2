/*
 * Throws AssertException when tensors or values disagree. The checks cover element type, full
 * shape, leading dimension, divisibility of flat lengths, or plain integer equality. Every check
 * compares each item against the first one. Shape-based checks first run the type check, so a type
 * mismatch is reported before any shape mismatch.
 */
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Brirotra;

namespace Drarelix.Viper.Utils;

public static class NAssert
{
    public static void SameType(params ITensor[] nodes)
    {
        SameType(nodes.Select(x => x.Type).ToArray());
    }

    /// <summary>
    /// An empty array fails on the index of element 0 rather than with AssertException; a single
    /// element always passes.
    /// </summary>
    public static void SameType(params ImValueType[] nodes)
    {
        var type = nodes[0];
        for (int i = 1; i < nodes.Length; i++) {
            var typeI = nodes[i];
            if (type != typeI) {
                throw new AssertException($"Value type do not match. Type {type} is not compatible with {typeI}.");
            }
        }
    }

    public static void SameShape(params ITensor[] nodes)
    {
        // Types are checked before shapes, so two tensors with equal shapes but different element
        // types still fail here.
        SameType(nodes);
        SameShape(nodes.Select(x => x.Shape).ToArray());
    }

    public static void SameShape(params Shape[] nodes)
    {
        var shape = nodes[0];

        for (int i = 1; i < nodes.Length; i++) {
            var shapeI = nodes[i];
            if (shape != shapeI) {
                throw new AssertException($"Shape do not match. Shape {shape} is not compatible with {shapeI}.");
            }
        }
    }

    /// <summary>
    /// A is accepted only when its flat length is a whole multiple of B's, e.g. 12 and 4 pass,
    /// while 12 and 5 throw.
    /// </summary>
    public static void BDividesA(ITensor a, ITensor b)
    {
        SameType(a, b);
        if (a.Shape.Flat % b.Shape.Flat != 0) {
            throw new AssertException($"Length of B must divide length of A");
        }
    }

    /// <summary>
    /// Compares Shape[0] of every tensor with that of the first tensor, after confirming all types
    /// match.
    /// </summary>
    public static void SameD0(params ITensor[] nodes)
    {
        SameType(nodes);
        var main = nodes[0];

        for (int i = 1; i < nodes.Length; i++) {
            var next = nodes[i];
            if (main.Shape[0] != next.Shape[0]) {
                throw new AssertException($"Last dimension of shape {main.Shape} do not match {next.Shape}.");
            }
        }
    }

    /// <summary>
    /// Every tensor must equal the given shape exactly, not just agree with the others.
    /// </summary>
    public static void HaveShape(Shape shape, params ITensor[] nodes)
    {
        SameType(nodes);
        for (int i = 0; i < nodes.Length; i++) {
            var currShape = nodes[i];
            if (shape != currShape.Shape) {
                throw new AssertException($"Expected shape {shape} do not match {currShape.Shape}.");
            }
        }
    }

    /// <summary>
    /// Exactly two values produce an expected/got message, value 0 being the expected one. Longer
    /// lists report the index of the first value that differs from value 0.
    /// </summary>
    public static void Equals(params int[] values)
    {
        if(values.Length == 2 && values[0] != values[1])
        {
            throw new AssertException($"Expected value {values[0]}, got value {values[1]}.");
        }

        var prev = values[0];
        for(int i = 1; i < values.Length; i++)
        {
            if(prev != values[i])
            {
                throw new AssertException($"All values must be {prev}. Value number {i} is {values[i]}.");
            }
        }
    }
}

/// <summary>
/// Derives from DrarelixException, so handlers for that base type also catch failed assertions.
/// </summary>
[Serializable]
public class AssertException : DrarelixException
{
    public AssertException() { }
    public AssertException(string message) : base(message) { }
    public AssertException(string message, Exception innerException) : base(message, innerException) { }
    protected AssertException(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}
