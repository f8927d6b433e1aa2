/*
 * Builds an expression evaluator whose constructor registers named functions and constants for a
 * tensor-description scripting language. It binds two library objects, "System" and "Math", as
 * values, and attaches functions either to those objects or to plain values such as tensors,
 * shapes, numbers and strings. Tensor arithmetic goes through two helpers that accept only
 * read-only tensors with initial values and wrap the computed arrays as new read-only buffers, so
 * results can feed further arithmetic. CheckContracts then evaluates contract expressions against
 * this setup and throws on the first one that is not true.
 */
using System;
using Brirotra;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Utils;

namespace Drarelix.Viper.Parser
{
    /// <summary>
    /// Because every registration happens in the constructor, each new instance starts with the
    /// same function table, and anything added later extends it.
    /// </summary>
    public class ImunitExpressionParser : ExpressionParser
    {
        /// <summary>
        /// In each AddFunction call, the generic arguments give the argument types in order, then
        /// the result type, as the lambdas' parameters and return values show. A first argument of
        /// type SystemLib or MathLib only selects the library object, and its lambda never reads
        /// it.
        /// </summary>
        public ImunitExpressionParser ()
        {
            // The "System" value has to be set so that expressions can reach the SystemLib-bound
            // functions below, such as the Shape, Array and type-name entries.
            SetValue("System", new SystemLib());
            // Load takes an assembly name and a class name and passes both to a new
            // ExternalAssembly without checking either.
            AddFunction<SystemLib, string, string, ExternalAssembly>("Load", (cnt, assemblyName, className) => new ExternalAssembly(assemblyName, className));

            // The parameters are named from d4 down to d0, so the outermost dimension comes first;
            // Shape(2, 3) gives d1 = 2 and d0 = 3. Ranks one through five are registered, and each
            // rank is its own overload.
            AddFunction<SystemLib, int, Shape>("Shape", (cnt, d0) => new Shape(d0));
            AddFunction<SystemLib, int, int, Shape>("Shape", (cnt, d1, d0) => new Shape(d1, d0));
            AddFunction<SystemLib, int, int, int, Shape>("Shape", (cnt, d2, d1, d0) => new Shape(d2, d1, d0));
            AddFunction<SystemLib, int, int, int, int, Shape>("Shape", (cnt, d3, d2, d1, d0) => new Shape(d3, d2, d1, d0));
            AddFunction<SystemLib, int, int, int, int, int, Shape>("Shape", (cnt, d4, d3, d2, d1, d0) => new Shape(d4, d3, d2, d1, d0));

            // Array, ArrayBuffer and Tensor are three names for identical lambdas. An int count
            // stands for the one-dimensional Shape(count), and without the bool argument the
            // tensor lives in the Buffer segment.
            AddFunction<SystemLib, ImValueType, Shape, Tensor>("Array", (cnt, type, shape) => new Tensor(shape, type, MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, Tensor>("Array", (cnt, type, count) => new Tensor(new Shape(count), type, MemorySegment.Buffer));
            // A staticMem of true puts the tensor in the ReadOnly segment and false keeps it in
            // Buffer. Only ReadOnly tensors can later pass the checks in UpdateConstantTensor.
            AddFunction<SystemLib, ImValueType, Shape, bool, Tensor>("Array", (cnt, type, shape, staticMem) => new Tensor(shape, type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, bool, Tensor>("Array", (cnt, type, count, staticMem) => new Tensor(new Shape(count), type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, Shape, Tensor>("ArrayBuffer", (cnt, type, shape) => new Tensor(shape, type, MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, Tensor>("ArrayBuffer", (cnt, type, count) => new Tensor(new Shape(count), type, MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, Shape, bool, Tensor>("ArrayBuffer", (cnt, type, shape, staticMem) => new Tensor(shape, type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, bool, Tensor>("ArrayBuffer", (cnt, type, count, staticMem) => new Tensor(new Shape(count), type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, Shape, Tensor>("Tensor", (cnt, type, shape) => new Tensor(shape, type, MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, Tensor>("Tensor", (cnt, type, count) => new Tensor(new Shape(count), type, MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, Shape, bool, Tensor>("Tensor", (cnt, type, shape, staticMem) => new Tensor(shape, type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));
            AddFunction<SystemLib, ImValueType, int, bool, Tensor>("Tensor", (cnt, type, count, staticMem) => new Tensor(new Shape(count), type, staticMem ? MemorySegment.ReadOnly : MemorySegment.Buffer));

            // The accessors below read properties of any ITensor. Where a property is nullable,
            // they return a default in its place rather than null.
            AddFunction<ITensor, ImValueType>("type", buffer => buffer.Type);
            AddFunction<ITensor, double>("rate", buffer => buffer.Frequency);
            AddFunction<ITensor, Shape>("shape", buffer => buffer.Shape);
            // An unset shift or offset reads as 0 and an unset scale as 1, so scripts always get a
            // number back.
            AddFunction<ITensor, int>("shift", buffer => buffer.Shifted ?? 0);
            AddFunction<ITensor, long>("offset", buffer => buffer.Offset ?? 0);
            AddFunction<ITensor, double>("scale", buffer => buffer.Scale ?? 1);
            // Sets the alignment on the tensor that was passed in and returns that same instance,
            // so the call can be chained, for example x.align(16).useMlMemory().
            AddFunction<ITensor, int, ITensor>("align",
                (buffer, byteAlign) =>
                {
                    buffer.ByteAlignment = byteAlign;
                    return buffer;
                });
            // Adds the UseMlModelMemory flag with a bitwise OR, which leaves every flag already
            // set in place. The same instance is returned for chaining.
            AddFunction<ITensor, ITensor>("useMlMemory",
                (buffer) =>
                {
                    buffer.Attributes |= TensorAttributes.UseMlModelMemory;
                    return buffer;
                });

            // Q31, Q15 and Q7 hand the value to the matching QConvert routine with the given
            // shift. Every other type returns the value unchanged, so quantize(0.5, Float32, 3)
            // gives 0.5.
            AddFunction<double, ImValueType, int, double>(
                "quantize",
                (value, type, shift) => type switch
                {
                    ImValueType.Q31 => QConvert.ConvertToQ31(value, shift),
                    ImValueType.Q15 => QConvert.ConvertToQ15(value, shift),
                    ImValueType.Q7  => QConvert.ConvertToQ7(value, shift),
                    _               => value,
                });

            // These element-wise functions act on raw arrays and are distinct from the Math
            // functions on scalars further down.
            AddFunction<Array, Array>("exp", a => ArrayExtensions.Exp(a));
            AddFunction<Array, double, Array>("pow", (a, b) => ArrayExtensions.Pow(a, b));
            AddFunction<Array, double, Array>("log", (a, b) => ArrayExtensions.Log(a, b));
            AddFunction<Array, Array>("sqrt", a => ArrayExtensions.Sqrt(a));
            AddFunction<Array, Array>("abs", a => ArrayExtensions.Abs(a));

            // Each tensor operation runs through UpdateConstantTensor, so it throws unless its
            // tensor operands are constant. Transpose takes one to four axis arguments, with the
            // outermost axis first.
            AddFunction<ITensor, int, ITensor>("transpose", (a, d0) => UpdateConstantTensor(a, b => b.Transpose(d0)));
            AddFunction<ITensor, int, int, ITensor>("transpose", (a, d1, d0) => UpdateConstantTensor(a, b => b.Transpose(d1, d0)));
            AddFunction<ITensor, int, int, int, ITensor>("transpose", (a, d2, d1, d0) => UpdateConstantTensor(a, b => b.Transpose(d2, d1, d0)));
            AddFunction<ITensor, int, int, int, int, ITensor>("transpose", (a, d3, d2, d1, d0) => UpdateConstantTensor(a, b => b.Transpose(d3, d2, d1, d0)));
            AddFunction<ITensor, Shape, ITensor>("reshape", (a, shape) => UpdateConstantTensor(a, b => b.Reshape(shape)));
            // For + and -, the tensor–tensor form needs both sides constant, while the
            // tensor–double form checks only the tensor.
            AddFunction<ITensor, ITensor, ITensor>("+", (a, b) => UpdateConstantTensor(a, b, (e, f) => e.Add(f)));
            AddFunction<ITensor, double, ITensor>("+", (a, b) => UpdateConstantTensor(a, e => e.Add(b)));
            AddFunction<ITensor, ITensor, ITensor>("-", (a, b) => UpdateConstantTensor(a, b, (e, f) => e.Sub(f)));
            AddFunction<ITensor, double, ITensor>("-", (a, b) => UpdateConstantTensor(a, e => e.Sub(b)));
            AddFunction<ITensor, ITensor, ITensor>("*", (a, b) => UpdateConstantTensor(a, b, (e, f) => e.Mul(f)));
            AddFunction<ITensor, double, ITensor>("*", (a, b) => UpdateConstantTensor(a, e => e.Mul(b)));
            // This constructor gives only * a double-first form. It swaps the operands and calls
            // Mul on the tensor's values, so 2 * t works, while 2 - t and 2 / t have no overload
            // here.
            AddFunction<double, ITensor, ITensor>("*", (a, b) => UpdateConstantTensor(b, e => e.Mul(a)));
            AddFunction<ITensor, ITensor, ITensor>("/", (a, b) => UpdateConstantTensor(a, b, (e, f) => e.Div(f)));
            AddFunction<ITensor, double, ITensor>("/", (a, b) => UpdateConstantTensor(a, e => e.Div(b)));

            AddFunction<Shape, int>("count", shape => shape.Count);
            AddFunction<Shape, int, int>("size", (shape, dim) => shape[dim].Size);
            AddFunction<Shape, int>("flat", shape => shape.Flat);
            AddFunction<Shape, int, int>("step", (shape, dim) => shape.GetStep(dim));
            AddFunction<Shape, int, int, int>("step", (shape, start, stop) => shape.GetStep(start, stop));
            AddFunction<Shape, int, int>("slot", (shape, dim) => shape.GetSlot(dim));
            // Replace, insert and remove each build a new Shape from the argument and change that
            // new instance rather than the argument. replace(s, 0, 4) sets axis 0 to size 4.
            AddFunction<Shape, int, int, Shape>("replace", (shape, axis, newSize) => new Shape(shape) {[axis] = new(newSize)});
            AddFunction<Shape, int, int, Shape>("insert", (shape, axis, newSize) => { var tmp = new Shape(shape); tmp.Insert(axis, new Dimension(newSize)); return tmp; });
            AddFunction<Shape, int, Shape>("remove", (shape, dim) => { var tmp = new Shape(shape); tmp.Remove(dim); return tmp; });
            // The ShapeBroadcast built from the two shapes is exposed through the five group
            // accessors that follow.
            AddFunction<Shape, Shape, ShapeBroadcast>("broadcast", (a, b) => new ShapeBroadcast(a, b));
            AddFunction<ShapeBroadcast, int>("left", bcast => bcast.Left);
            AddFunction<ShapeBroadcast, int>("group1", bcast => bcast.Group1);
            AddFunction<ShapeBroadcast, int>("middle", bcast => bcast.Middle);
            AddFunction<ShapeBroadcast, int>("group2", bcast => bcast.Group2);
            AddFunction<ShapeBroadcast, int>("right", bcast => bcast.Right);

            // Type names are reached as functions on System, for example System.Float32, and each
            // one returns the matching ImValueType.
            AddFunction<SystemLib, ImValueType>("Float32", cnt => ImValueType.Float32);
            AddFunction<SystemLib, ImValueType>("Float64", cnt => ImValueType.Float64);
            AddFunction<SystemLib, ImValueType>("Int8", cnt => ImValueType.Int8);
            AddFunction<SystemLib, ImValueType>("Int16", cnt => ImValueType.Int16);
            AddFunction<SystemLib, ImValueType>("Int32", cnt => ImValueType.Int32);
            AddFunction<SystemLib, ImValueType>("Int64", cnt => ImValueType.Int64);
            AddFunction<SystemLib, ImValueType>("UInt8", cnt => ImValueType.UInt8);
            AddFunction<SystemLib, ImValueType>("UInt16", cnt => ImValueType.UInt16);
            AddFunction<SystemLib, ImValueType>("UInt32", cnt => ImValueType.UInt32);
            AddFunction<SystemLib, ImValueType>("UInt64", cnt => ImValueType.UInt64);
            AddFunction<SystemLib, ImValueType>("Q7", cnt => ImValueType.Q7);
            AddFunction<SystemLib, ImValueType>("Q15", cnt => ImValueType.Q15);
            AddFunction<SystemLib, ImValueType>("Q31", cnt => ImValueType.Q31);
            AddFunction<SystemLib, ImValueType>("D8", cnt => ImValueType.D8);
            AddFunction<SystemLib, ImValueType>("D16", cnt => ImValueType.D16);
            AddFunction<SystemLib, ImValueType>("D32", cnt => ImValueType.D32);
            // If the short name does not parse, a DrarelixException quoting the input string is
            // thrown.
            AddFunction<SystemLib, string, ImValueType>("parseType", (cnt, str) => str.TryParseShortName(out var type) ? type : throw new DrarelixException($"Unable to parse type '{str}'"));
            // The name "size" also exists on Shape, where it takes a dimension; the receiver type
            // decides which version runs. Called on an ImValueType, it returns the byte size of
            // one element.
            AddFunction<ImValueType, int>("size", type => type.ByteSize());

            // Binding "Math" lets expressions call the MathLib-receiver versions below as
            // Math.name(...). Most of them are also registered a second time directly on numbers.
            SetValue("Math", new MathLib());

            // The int overloads sit beside the double ones. (int) casts truncate toward zero, so
            // int(-2.7) gives -2.
            AddFunction<MathLib, int, double>("real", (lib, a) => a);
            AddFunction<MathLib, double, int>("int", (lib, a) => (int)a);

            AddFunction<MathLib, int, int>("abs", (lib, a) => Math.Abs(a));
            AddFunction<MathLib, double, double>("abs", (lib, a) => Math.Abs(a));

            AddFunction<MathLib, double, double, double>("max", (lib, a, b) => Math.Max(a, b));
            AddFunction<MathLib, int, int, int>("max", (lib, a, b) => Math.Max(a, b));

            AddFunction<MathLib, double, double, double>("min", (lib, a, b) => Math.Min(a, b));
            AddFunction<MathLib, int, int, int>("min", (lib, a, b) => Math.Min(a, b));

            AddFunction<MathLib, double, double, double>("pow", (lib, a, b) => Math.Pow(a, b));
            // The integer pow computes in double and then truncates, so pow(2, 10) gives 1024 and
            // pow(2, -1) gives 0.
            AddFunction<MathLib, int, int, int>("pow", (lib, a, b) => (int)Math.Pow(a, b));

            AddFunction<MathLib, double, double>("exp", (lib, a) => Math.Exp(a));
            AddFunction<MathLib, double, double, double>("log", (lib, a, b) => Math.Log(a, b));
            AddFunction<MathLib, double, double>("log", (lib, a) => Math.Log(a));
            AddFunction<MathLib, double, double>("log10", (lib, a) => Math.Log10(a));

            // Since the argument is a double, inv(0) gives positive infinity instead of throwing.
            AddFunction<MathLib, double, double>("inv", (lib, a) => 1 / a);

            // Floor, ceil, round and trunc all return int. floor(-1.5) gives -2, while trunc(-1.5)
            // gives -1.
            AddFunction<MathLib, double, int>("floor", (lib, a) => (int)Math.Floor(a));
            AddFunction<MathLib, double, int>("ceil", (lib, a) => (int)Math.Ceiling(a));
            // Math.Round without a mode rounds halves to the nearest even number, so round(2.5)
            // gives 2 and round(3.5) gives 4.
            AddFunction<MathLib, double, int>("round", (lib, a) => (int)Math.Round(a));
            AddFunction<MathLib, double, int>("trunc", (lib, a) => (int)Math.Truncate(a));


            // These receiver-less copies let a number call a function directly, such as x.abs().
            // Of all these scalar functions, only log2 is registered here alone and has no
            // Math.log2 counterpart.
            AddFunction<int, double>("real", (a) => a);
            AddFunction<double, int>("int", (a) => (int)a);

            AddFunction<int, int>("abs", (a) => Math.Abs(a));
            AddFunction<double, double>("abs", (a) => Math.Abs(a));

            AddFunction<double, double, double>("max", (a, b) => Math.Max(a, b));
            AddFunction<int, int, int>("max", (a, b) => Math.Max(a, b));

            AddFunction<double, double, double>("min", (a, b) => Math.Min(a, b));
            AddFunction<int, int, int>("min", (a, b) => Math.Min(a, b));

            AddFunction<double, double, double>("pow", (a, b) => Math.Pow(a, b));
            AddFunction<int, int, int>("pow", (a, b) => (int)Math.Pow(a, b));

            AddFunction<double, double>("exp", (a) => Math.Exp(a));
            AddFunction<double, double>("sqrt", (a) => Math.Sqrt(a));
            AddFunction<double, double, double>("log", (a, b) => Math.Log(a, b));
            // Computes the base-2 logarithm through the two-argument Math.Log, so log2(8) gives 3.
            AddFunction<double, double>("log2", (a) => Math.Log(a, 2));
            AddFunction<double, double>("log", (a) => Math.Log(a));
            AddFunction<double, double>("log10", (a) => Math.Log10(a));

            AddFunction<double, double>("inv", (a) => 1 / a);

            AddFunction<double, int>("floor", (a) => (int)Math.Floor(a));
            AddFunction<double, int>("ceil", (a) => (int)Math.Ceiling(a));
            AddFunction<double, int>("round", (a) => (int)Math.Round(a));
            AddFunction<double, int>("trunc", (a) => (int)Math.Truncate(a));
            AddFunction<int, int>("factorial", (a) => MathLib.Factorial(a));

            // Rounds x up to the next multiple of step. For x = 10 and step = 4, x % step is 2, so
            // the result is 10 - 2 + 4 = 12, and x = 8 stays 8. For x = -5, -5 % 4 is -1, which is
            // not above zero, so the result is -5 + 1 = -4. A step of 0 throws
            // DivideByZeroException.
            AddFunction<MathLib, int, int, int>("ceilstep", (lib, x, step) => x - x % step + (x % step > 0 ? step : 0));
            AddFunction<MathLib, int, int>("factorial", (lib, a) => MathLib.Factorial(a));
            AddFunction<MathLib, double, double>("sqrt", (lib, a) => Math.Sqrt(a));

            AddFunction<MathLib, double>("E", lib => Math.E);
            AddFunction<MathLib, double>("PI", lib => Math.PI);
            // double.Epsilon is the smallest positive double, not a machine epsilon for comparing
            // values near 1.
            AddFunction<MathLib, double>("Epsilon", lib => double.Epsilon);
            AddFunction<MathLib, double>("NaN", lib => double.NaN);
            AddFunction<MathLib, double>("MinValue", lib => double.MinValue);
            AddFunction<MathLib, double>("MaxValue", lib => double.MaxValue);

            AddFunction<MathLib, double, int>("sign", (lib, a) => Math.Sign(a));
            AddFunction<MathLib, int, int>("sign", (lib, a) => Math.Sign(a));

            AddFunction<MathLib, double, double>("sin", (lib, a) => Math.Sin(a));
            AddFunction<MathLib, double, double>("sinh", (lib, a) => Math.Sinh(a));
            AddFunction<MathLib, double, double>("asin", (lib, a) => Math.Asin(a));
            AddFunction<MathLib, double, double>("cos", (lib, a) => Math.Cos(a));
            AddFunction<MathLib, double, double>("cosh", (lib, a) => Math.Cosh(a));
            AddFunction<MathLib, double, double>("acos", (lib, a) => Math.Acos(a));
            AddFunction<MathLib, double, double>("tan", (lib, a) => Math.Tan(a));
            AddFunction<MathLib, double, double>("tanh", (lib, a) => Math.Tanh(a));
            AddFunction<MathLib, double, double>("atan", (lib, a) => Math.Atan(a));
            AddFunction<MathLib, double, double, double>("atan2", (lib, y, x) => Math.Atan2(y, x));

            // Concatenation starts from the empty string, so any right operand, null included, is
            // turned into text and appended.
            AddFunction<string, object, string>("+", (a, b) => "" + a + b);
            AddFunction<string, int>("length", (str) => str.Length);
            AddFunction<string, string>("trim", (str) => str.Trim());
            AddFunction<string, string>("trimStart", (str) => str.TrimStart());
            AddFunction<string, string>("trimEnd", (str) => str.TrimEnd());
            AddFunction<string, string, bool>("contains", (str, value) => str.Contains(value));
            AddFunction<string, string, bool>("startsWith", (str, value) => str.StartsWith(value));
            AddFunction<string, string, bool>("endsWith", (str, value) => str.EndsWith(value));
            // indexOf, lastIndexOf and compare all use invariant-culture comparison. indexOf and
            // lastIndexOf return -1 when the value is not found.
            AddFunction<string, string, int>("indexOf", (str, value) => str.IndexOf(value, StringComparison.InvariantCulture));
            AddFunction<string, string, int>("lastIndexOf", (str, value) => str.LastIndexOf(value, StringComparison.InvariantCulture));
            AddFunction<string, string, int>("compare", (str, value) => string.Compare(str, value, StringComparison.InvariantCulture));
            AddFunction<string, string>("toLower", (str) => str.ToLowerInvariant());
            AddFunction<string, string>("toUpper", (str) => str.ToUpperInvariant());
            AddFunction<string, int, string, string>("insert", (str, startIndex, value) => str.Insert(startIndex, value));
            AddFunction<string, string, string, string>("replace", (str, oldValue, newValue) => str.Replace(oldValue, newValue));
            // The one-argument remove cuts everything from startIndex to the end, while the
            // two-argument form removes only count characters. An index out of range throws
            // ArgumentOutOfRangeException.
            AddFunction<string, int, string>("remove", (str, startIndex) => str.Remove(startIndex));
            AddFunction<string, int, int, string>("remove", (str, startIndex, count) => str.Remove(startIndex, count));
        }

        /// <summary>
        /// Allows arithmetic only on tensors in the ReadOnly segment that carry InitValues. It
        /// applies the update to those values and throws a DrarelixException otherwise.
        /// </summary>
        private static ITensor UpdateConstantTensor(ITensor source, Func<Array, Array> update)
        {
            if ((source.Segment != MemorySegment.ReadOnly) || (source.InitValues == null))
            {
                throw new DrarelixException("Operation only supported on constant tensors");
            }

            // The computed array is wrapped as a new read-only buffer, so the result passes this
            // same check again and (a + 1) * 2 can be chained.
            return update(source.InitValues).ToReadonlyBuffer();
        }

        /// <summary>
        /// The binary form checks a before b, so when both fail the error comes from a. The two
        /// arrays are passed in operand order, which matters for Sub and Div.
        /// </summary>
        private static ITensor UpdateConstantTensor(ITensor a, ITensor b, Func<Array, Array, Array> update)
        {
            if ((a.Segment != MemorySegment.ReadOnly) || (a.InitValues == null))
            {
                throw new DrarelixException("Operation only supported on constant tensors");
            }

            if ((b.Segment != MemorySegment.ReadOnly) || (b.InitValues == null))
            {
                throw new DrarelixException("Operation only supported on constant tensors");
            }

            return update(a.InitValues, b.InitValues).ToReadonlyBuffer();
        }

        /// <summary>
        /// A null sequence counts as no contracts. Contracts are checked in order, and the first
        /// failure throws an AssertException, so later contracts are not evaluated.
        /// </summary>
        public void CheckContracts(System.Collections.Generic.IEnumerable<Contract> contracts)
        {
            if (contracts == null)
                return;
            foreach (var pair in contracts)
            {
                // Only a result equal to boxed true passes. A non-boolean result, such as 1,
                // counts as a failure and raises the assertion with the contract's interpolated
                // message.
                var value = Evaluate(pair.Expression, false);
                if (!Equals(value, true))
                    throw new Viper.Utils.AssertException(InterpolateString(pair.Message, "<###>"));
            }
        }
    }
}
