/*
 * Validation helpers for array buffers and integer lists. Each compares every element with the
 * first one and throws AssertException at the first mismatch. Checks on buffers run the value-type
 * check first. An empty argument list fails on nodes[0] or values[0] with an index error instead
 * of an AssertException.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using System.Linq;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.Utils
{
    public static class NAssert
    {
        public static void SameType(params IArrayBuffer[] nodes)
        {
            // The buffer overload compares the buffers' Type values through the ValueType
            // overload.
            SameType(nodes.Select(x => x.Type).ToArray());
        }

        public static void SameType(params ValueType[] nodes)
        {
            var reference = nodes[0];
            for (var i = 1; i < nodes.Length; i++)
            {
                var x = nodes[i];
                if (reference != x)
                {
                    throw new AssertException($"Value type do not match. Type {reference} is not compatible with {x}.");
                }
            }
        }

        public static void SameShape(params IArrayBuffer[] nodes)
        {
            SameType(nodes);
            // Types are checked before shapes, so buffers that differ in both report the type
            // mismatch.
            SameShape(nodes.Select(x => x.Shape).ToArray());
        }

        public static void SameShape(params Shape[] nodes)
        {
            var reference = nodes[0];
            for (var i = 1; i < nodes.Length; i++)
            {
                var x = nodes[i];
                if (reference != x)
                {
                    throw new AssertException($"Shape do not match. Shape {reference} is not compatible with {x}.");
                }
            }
        }

        /// <summary>
        /// Compares the Flat values of the two shapes. For example, flat lengths 12 and 4 pass,
        /// while 12 and 5 fail.
        /// </summary>
        public static void BDividesA(IArrayBuffer a, IArrayBuffer b)
        {
            SameType(a, b);
            if (a.Shape.Flat % b.Shape.Flat != 0)
            {
                throw new AssertException("Length of B must divide length of A");
            }
        }

        /// <summary>
        /// Only index 0 of each shape is compared. The other dimensions may differ.
        /// </summary>
        public static void SameD0(params IArrayBuffer[] nodes)
        {
            SameType(nodes);
            var reference = nodes[0];
            for (var i = 1; i < nodes.Length; i++)
            {
                var x = nodes[i];
                if (reference.Shape[0] != x.Shape[0])
                {
                    throw new AssertException($"Last dimension of shape {reference.Shape} do not match {x.Shape}.");
                }
            }
        }

        /// <summary>
        /// Every buffer must equal the given shape exactly, not just one another.
        /// </summary>
        public static void HaveShape(Shape shape, params IArrayBuffer[] nodes)
        {
            SameType(nodes);
            for (var i = 0; i < nodes.Length; i++)
            {
                var x = nodes[i];
                if (shape != x.Shape)
                {
                    throw new AssertException($"Expected shape {shape} do not match {x.Shape}.");
                }
            }
        }

        /// <summary>
        /// With exactly two values, the first is treated as the expected value and the second as
        /// the actual value. With more, all must match the first. For example, Equals(3, 3, 4)
        /// reports "Value number 2 is 4".
        /// </summary>
        public static void Equals(params int[] values)
        {
            // A two-value mismatch is reported here with the expected/got message. A matching pair
            // passes the loop below unchanged.
            if (values.Length == 2 && values[0] != values[1])
            {
                throw new AssertException($"Expected value {values[0]}, got value {values[1]}.");
            }
            var reference = values[0];
            for (var i = 1; i < values.Length; i++)
            {
                var x = values[i];
                if (reference != x)
                {
                    throw new AssertException($"All values must be {reference}. Value number {i} is {x}.");
                }
            }
        }
    }
}
