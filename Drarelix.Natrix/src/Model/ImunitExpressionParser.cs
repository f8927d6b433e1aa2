/*
 * Builds an expression parser that knows a fixed library of shape, buffer, type, math and array
 * functions, then binds a unit's declared parameters to values. The constructor registers each
 * function by name, with several lambdas sharing one name where their parameter lists differ, and
 * each buffer it creates takes its id from the same IIdFactory. Resolve walks the parameters in
 * order, filling the inherited value table with defaults, evaluated expressions and allocated
 * buffers, and writes outputs into the globals table under their pipe names so other units' inputs
 * can find them there. CheckContracts evaluates through the same parser, so when it runs after
 * Resolve it sees every name Resolve bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Utils;
using ValueType = Drarelix.Natrix.Object.ValueType;
#pragma warning disable 1591                                                       
namespace Drarelix.Natrix.Model
{
    /// <summary>
    /// Holds no bound names of its own; every value lives in the inherited table written through
    /// SetValue and read through Values.
    /// </summary>
    public class ImunitExpressionParser : ExpressionParser
    {
        /// <summary>
        /// Source of the id for every buffer allocated here, both in registered functions and in
        /// Resolve; the lambdas read this property when they run, not when they are registered.
        /// </summary>
        IIdFactory IdFactory { get; }

        public ImunitExpressionParser(IIdFactory idFactory)
        {
            // A null factory is replaced by new IdFactory(0), so later NextId calls never go
            // through a null reference.
            IdFactory = idFactory ?? new IdFactory(0);

            // Binds System to a SystemLib; the constructor-style and type-name functions below all
            // take a SystemLib as their first argument, so they apply to this value rather than to
            // a bare call.
            SetValue("System", new SystemLib());
            
            #region System functions
            // Five overloads take one to five sizes, outermost first with the last always named
            // d0; Shape(2, 3) builds a two-dimensional shape with d1 = 2 and d0 = 3.
            AddFunction(
                "Shape",
                (SystemLib cnt, int d0) => new Shape(d0)
            );
            AddFunction(
                "Shape",
                (SystemLib cnt, int d1, int d0) => new Shape(d1, d0)
            );
            AddFunction(
                "Shape",
                (SystemLib cnt, int d2, int d1, int d0) => new Shape(d2, d1, d0)
            );
            AddFunction(
                "Shape",
                (SystemLib cnt, int d3, int d2, int d1, int d0) => new Shape(d3, d2, d1, d0)
            );
            AddFunction(
                "Shape",
                (SystemLib cnt, int d4, int d3, int d2, int d1, int d0) => new Shape(d4, d3, d2, d1, d0)
            );

            // Array, ArrayBuffer and Tensor are three names for the same four constructors: a
            // Shape or a plain count, where count n becomes Shape(n), optionally followed by a
            // segment flag. Each call draws a new id, so two identical calls give two distinct
            // buffers.
            AddFunction(
                "Array",
                (SystemLib cnt, ValueType type, Shape shape) => new ArrayBuffer(IdFactory.NextId(), shape, type, MemorySegment.Buffer)
            );
            AddFunction(
                "Array",
                (SystemLib cnt, ValueType type, int count) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, MemorySegment.Buffer)
            );
            // staticMem true selects MemorySegment.Static; false keeps the Buffer segment that the
            // forms without the flag use.
            AddFunction(
                "Array",
                (SystemLib cnt, ValueType type, Shape shape, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), shape, type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );
            AddFunction(
                "Array",
                (SystemLib cnt, ValueType type, int count, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );
            AddFunction(
                "ArrayBuffer",
                (SystemLib cnt, ValueType type, Shape shape) => new ArrayBuffer(IdFactory.NextId(), shape, type, MemorySegment.Buffer)
            );
            AddFunction(
                "ArrayBuffer",
                (SystemLib cnt, ValueType type, int count) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, MemorySegment.Buffer)
            );
            AddFunction(
                "ArrayBuffer",
                (SystemLib cnt, ValueType type, Shape shape, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), shape, type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );
            AddFunction(
                "ArrayBuffer",
                (SystemLib cnt, ValueType type, int count, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );
            AddFunction(
                "Tensor",
                (SystemLib cnt, ValueType type, Shape shape) => new ArrayBuffer(IdFactory.NextId(), shape, type, MemorySegment.Buffer)
            );
            AddFunction(
                "Tensor",
                (SystemLib cnt, ValueType type, int count) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, MemorySegment.Buffer)
            );
            AddFunction(
                "Tensor",
                (SystemLib cnt, ValueType type, Shape shape, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), shape, type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );
            AddFunction(
                "Tensor",
                (SystemLib cnt, ValueType type, int count, bool staticMem) => new ArrayBuffer(IdFactory.NextId(), new Shape(count), type, staticMem ? MemorySegment.Static : MemorySegment.Buffer)
            );

            // These accessors apply to any IArrayBuffer, letting expressions read its element
            // type, data rate, shape and id.
            AddFunction(
                "type",
                (IArrayBuffer buffer) => buffer.Type
            );
            AddFunction(
                "rate",
                (IArrayBuffer buffer) => buffer.DataRateFactor
            );
            AddFunction(
                "shape",
                (IArrayBuffer buffer) => buffer.Shape
            );
            AddFunction(
                "qkey",
                (IArrayBuffer buffer) => buffer.Id
            );
            // The quantization accessors fall back when Quantized is null: offset 0.0, scale 1.0,
            // not saturated, and qmin +infinity above qmax -infinity, an inverted range, so an
            // unquantized buffer still answers each query.
            AddFunction(
                "offset",
                (IArrayBuffer buffer) => buffer.Quantized?.Offset ?? 0.0
            );
            AddFunction(
                "scale",
                (IArrayBuffer buffer) => buffer.Quantized?.Scale ?? 1.0
            );
            AddFunction(
                "is_saturated",
                (IArrayBuffer buffer) => buffer.Quantized?.Saturated ?? false
            );
            AddFunction(
                "qmin",
                (IArrayBuffer buffer) => buffer.Quantized?.Min ?? double.PositiveInfinity
            );
            AddFunction(
                "qmax",
                (IArrayBuffer buffer) => buffer.Quantized?.Max ?? double.NegativeInfinity
            );

            // count, flat, step and slot pass straight to Shape members; size(shape, dim) indexes
            // the shape, so it gives the extent of one dimension.
            AddFunction(
                "count",
                (Shape shape) => shape.Count
            );
            AddFunction(
                "size",
                (Shape shape, int dim) => shape[dim]
            );
            AddFunction(
                "flat",
                (Shape shape) => shape.Flat
            );
            AddFunction(
                "step",
                (Shape shape, int dim) => shape.GetStep(dim)
            );
            // The two-index step passes a start and stop dimension to GetStep instead of a single
            // one.
            AddFunction(
                "step",
                (Shape shape, int start, int stop) => shape.GetStep(start, stop)
            );
            AddFunction(
                "slot",
                (Shape shape, int dim) => shape.GetSlot(dim)
            );

            // replace, insert and remove each build a new Shape from the argument and change that
            // one, so the Shape passed in is not the object being altered.
            AddFunction(
                "replace",
                (Shape shape, int axis, int newSize) =>
                {
                    var result = new Shape(shape);
                    result[axis] = newSize;
                    return result;
                }
            );

            AddFunction(
                "insert",
                (Shape shape, int axis, int newSize) =>
                {
                    var result = new Shape(shape);
                    result.Insert(axis, newSize);
                    return result;
                }
            );

            AddFunction(
                "remove",
                (Shape shape, int dim) =>
                {
                    var result = new Shape(shape);
                    result.Remove(dim);
                    return result;
                }
            );

            // broadcast wraps two shapes in a ShapeBroadcast; left, group1, middle, group2 and
            // right only read its properties, so how the two shapes are split is decided inside
            // ShapeBroadcast.
            AddFunction(
                "broadcast",
                (Shape a, Shape b) =>
                {
                    return new ShapeBroadcast(a, b);
                }
            );

            AddFunction(
                "left",
                (ShapeBroadcast bcast) =>
                {
                    return bcast.Left;
                }
            );

            AddFunction(
                "group1",
                (ShapeBroadcast bcast) =>
                {
                    return bcast.Group1;
                }
            );

            AddFunction(
                "middle",
                (ShapeBroadcast bcast) =>
                {
                    return bcast.Middle;
                }
            );

            AddFunction(
                "group2",
                (ShapeBroadcast bcast) =>
                {
                    return bcast.Group2;
                }
            );

            AddFunction(
                "right",
                (ShapeBroadcast bcast) =>
                {
                    return bcast.Right;
                }
            );

            // Type-name functions return ValueType constants, so an expression can pass a type to
            // Array or compare it with type(buffer).
            AddFunction(
                "Float32",
                (SystemLib cnt) => ValueType.Float32
            );
            AddFunction(
                "Float64",
                (SystemLib cnt) => ValueType.Float64
            );
            AddFunction(
                "Int8",
                (SystemLib cnt) => ValueType.Int8
            );
            AddFunction(
                "Int16",
                (SystemLib cnt) => ValueType.Int16
            );
            AddFunction(
                "Int32",
                (SystemLib cnt) => ValueType.Int32
            );
            AddFunction(
                "Int64",
                (SystemLib cnt) => ValueType.Int64
            );
            AddFunction(
                "QDyn8",
                (SystemLib cnt) => ValueType.QDyn8
            );
            AddFunction(
                "QDyn16",
                (SystemLib cnt) => ValueType.QDyn16
            );
            AddFunction(
                "QDyn32",
                (SystemLib cnt) => ValueType.QDyn32
            );
            // This size overload takes a ValueType and gives its byte size; it differs from
            // size(shape, dim) only by argument types.
            AddFunction(
                "size",
                (ValueType type) => type.ByteSize()
            );
            #endregion

            #region Math functions
            // Math functions take a MathLib first, the value bound here, except one factorial
            // overload that takes a bare int.
            SetValue("Math", new MathLib());
            AddFunction("real", (MathLib lib, int a) => (double)a);
            // The cast truncates toward zero: int(-2.7) gives -2 and int(2.7) gives 2.
            AddFunction("int", (MathLib lib, double a) => (int)a);
            AddFunction("abs", (MathLib lib, int a) => Math.Abs(a));
            AddFunction("abs", (MathLib lib, double a) => Math.Abs(a));
            AddFunction("max", (MathLib lib, double a, double b) => Math.Max(a, b));
            AddFunction("max", (MathLib lib, int a, int b) => Math.Max(a, b));
            AddFunction("min", (MathLib lib, double a, double b) => Math.Min(a, b));
            AddFunction("min", (MathLib lib, int a, int b) => Math.Min(a, b));
            AddFunction("pow", (MathLib lib, double a, double b) => Math.Pow(a, b));
            // The int pow computes in double and truncates back: pow(2, 10) gives 1024.0, then
            // 1024.
            AddFunction("pow", (MathLib lib, int a, int b) => (int)Math.Pow(a, b));
            AddFunction("exp", (MathLib lib, double a) => Math.Exp(a));
            AddFunction("log", (MathLib lib, double a, double b) => Math.Log(a, b));
            AddFunction("log", (MathLib lib, double a) => Math.Log(a));
            AddFunction("log10", (MathLib lib, double a) => Math.Log10(a));
            // floor, ceil, round and trunc return int, so their results can feed int arguments
            // such as Shape sizes.
            AddFunction("floor", (MathLib lib, double a) => (int)Math.Floor(a));
            AddFunction("ceil", (MathLib lib, double a) => (int)Math.Ceiling(a));
            // Math.Round without a mode rounds halves to even: round(2.5) gives 2 and round(3.5)
            // gives 4.
            AddFunction("round", (MathLib lib, double a) => (int)Math.Round(a));
            AddFunction("trunc", (MathLib lib, double a) => (int)Math.Truncate(a));
            // This factorial overload needs no MathLib argument; the one taking MathLib computes
            // the same value.
            AddFunction("factorial", (int a) => MathLib.Factorial(a));
            // Rounds x up to a multiple of step: x = 10, step = 4 gives 10 - 2 + 4 = 12, and x = 8
            // gives 8 - 0 + 0 = 8. C# remainder keeps the sign of x, so x = -5, step = 4 gives -5
            // - (-1) + 0 = -4; step 0 throws DivideByZeroException.
            AddFunction("ceilstep", (MathLib lib, int x, int step) => x - x % step + (x % step > 0 ? step : 0));
            AddFunction("factorial", (MathLib lib, int a) => MathLib.Factorial(a));
            AddFunction("sqrt", (MathLib lib, double a) => Math.Sqrt(a));
            AddFunction("E", (MathLib lib) => Math.E);
            AddFunction("PI", (MathLib lib) => Math.PI);
            // Double.Epsilon is the smallest positive subnormal double, about 4.94e-324, not the
            // gap between 1.0 and the next double.
            AddFunction("Epsilon", (MathLib lib) => Double.Epsilon);
            AddFunction("NaN", (MathLib lib) => Double.NaN);
            // MinValue is the most negative finite double, not the smallest positive one.
            AddFunction("MinValue", (MathLib lib) => Double.MinValue);
            AddFunction("MaxValue", (MathLib lib) => Double.MaxValue);
            AddFunction("sign", (MathLib lib, double a) => Math.Sign(a));
            AddFunction("sign", (MathLib lib, int a) => Math.Sign(a));
            AddFunction("sin", (MathLib lib, double a) => Math.Sin(a));
            AddFunction("sinh", (MathLib lib, double a) => Math.Sinh(a));
            AddFunction("asin", (MathLib lib, double a) => Math.Asin(a));
            AddFunction("cos", (MathLib lib, double a) => Math.Cos(a));
            AddFunction("cosh", (MathLib lib, double a) => Math.Cosh(a));
            AddFunction("acos", (MathLib lib, double a) => Math.Acos(a));
            AddFunction("tan", (MathLib lib, double a) => Math.Tan(a));
            AddFunction("tanh", (MathLib lib, double a) => Math.Tanh(a));
            AddFunction("atan", (MathLib lib, double a) => Math.Atan(a));
            AddFunction("atan2", (MathLib lib, double y, double x) => Math.Atan2(y, x));
            #endregion

            #region Array functions
            // buffer wraps a plain array through ToReadonlyBuffer with a fresh id; type and shape
            // describe a plain array without wrapping it.
            AddFunction(
                "buffer",
                (System.Array array) => array.ToReadonlyBuffer(IdFactory.NextId())
            );
            AddFunction(
                "type",
                (System.Array array) => array.GetValueType()
            );
            AddFunction(
                "shape",
                (System.Array array) => new Shape(array)
            );
            // The array forms of exp, pow, log, sqrt and abs share names with the Math ones but
            // take an array instead of a MathLib first, so the two sets take different argument
            // types.
            AddFunction(
                "exp",
                (System.Array a) => ArrayExtensions.Exp(a)
            );
            AddFunction(
                "pow",
                (System.Array a, double b) => ArrayExtensions.Pow(a, b)
            );
            AddFunction(
                "log",
                (System.Array a, double b) => ArrayExtensions.Log(a, b)
            );
            AddFunction(
                "sqrt",
                (System.Array a) => ArrayExtensions.Sqrt(a)
            );
            AddFunction(
                "abs",
                (System.Array a) => ArrayExtensions.Abs(a)
            );
            // transpose takes one to four axis indices, outermost first, and packs them into an
            // int array for ArrayExtensions.Transpose.
            AddFunction(
                "transpose",
                (System.Array a, int d0) => ArrayExtensions.Transpose(a, new int[] { d0 })
            );
            AddFunction(
                "transpose",
                (System.Array a, int d1, int d0) => ArrayExtensions.Transpose(a, new int[] { d1, d0 })
            );
            AddFunction(
                "transpose",
                (System.Array a, int d2, int d1, int d0) => ArrayExtensions.Transpose(a, new int[] { d2, d1, d0 })
            );
            AddFunction(
                "transpose",
                (System.Array a, int d3, int d2, int d1, int d0) => ArrayExtensions.Transpose(a, new int[] { d3, d2, d1, d0 })
            );
            AddFunction(
                "reshape",
                (System.Array a, Shape shape) => ArrayExtensions.Reshape(a, shape)
            );
            // Arithmetic operators are registered as functions named +, -, * and /, each for array
            // with array and array with double.
            AddFunction(
                "+",
                (System.Array a, System.Array b) => ArrayExtensions.Add(a, b)
            );
            AddFunction(
                "+",
                (System.Array a, double b) => ArrayExtensions.Add(a, b)
            );
            AddFunction(
                "-",
                (System.Array a, System.Array b) => ArrayExtensions.Sub(a, b)
            );
            AddFunction(
                "-",
                (System.Array a, double b) => ArrayExtensions.Sub(a, b)
            );
            AddFunction(
                "*",
                (System.Array a, System.Array b) => ArrayExtensions.Mul(a, b)
            );
            AddFunction(
                "*",
                (System.Array a, double b) => ArrayExtensions.Mul(a, b)
            );
            // A scalar on the left is handled only for *, by swapping the operands into Mul(array,
            // scalar), which gives the same result since multiplication commutes.
            AddFunction(
                "*",
                (double a, System.Array b) => ArrayExtensions.Mul(b, a)
            );
            AddFunction(
                "/",
                (System.Array a, System.Array b) => ArrayExtensions.Div(a, b)
            );
            AddFunction(
                "/",
                (System.Array a, double b) => ArrayExtensions.Div(a, b)
            );
            #endregion
        }

        /// <summary>
        /// Binds each parameter in list order, so an expression later in the list can use names set
        /// by earlier ones; returns the first output buffer resolved, or null if none. quick skips
        /// DataSet parameters without a supplied array and all External parameters.
        /// </summary>
        public IArrayBuffer Resolve(IEnumerable<UnitParameter> parameters, Variables globals = null, bool quick = false)
        {
            // firstOutputBuffer keeps the first output, but firstInputBuffer is overwritten by
            // each input that resolves, so after the loop it holds the last one.
            IArrayBuffer firstOutputBuffer = null;
            IArrayBuffer firstInputBuffer = null;
            foreach (var param in parameters)
            {
                // When nothing is stored under the name, paramValue stays null, and each case
                // below treats null as not supplied.
                Values.TryGetValue(param.Name, out object paramValue);

                switch (param)
                {
                    case InputSocketParameter isp:
                        #region Input socket parameter
                        // Inputs are looked up three ways in order: a PipeReference by its pipe
                        // name in globals, a string as a globals name, then the parameter's own
                        // Pipe if still null. A failed lookup leaves null so the next step can
                        // still fill it, and each hit is stored back under the parameter's name.
                        if (paramValue is PipeReference pipeReference)
                        {
                            globals.TryGetValue(pipeReference.Pipe, out IExpression pipeValue);
                            paramValue = pipeValue;
                            SetValue(param.Name, paramValue);
                        }

                        if (paramValue is string str)
                        {
                            globals.TryGetValue(str, out IExpression strValue);
                            paramValue = strValue;
                            SetValue(param.Name, paramValue);
                        }

                        if (paramValue == null && globals != null && !string.IsNullOrWhiteSpace(isp.Pipe) && globals.TryGetValue(isp.Pipe, out IExpression obj))
                        {
                            paramValue = obj;
                            SetValue(isp.Name, obj);
                        }

                        // An optional input with nothing found is skipped without binding
                        // anything.
                        if (paramValue == null && isp.Optional)
                            continue;

                        // A raw array is wrapped in a ReadOnly ArrayBuffer whose shape and value
                        // type are taken from the array itself, with the array passed in as the
                        // data.
                        if (paramValue is Array inputArray)
                            paramValue = new ArrayBuffer(IdFactory.NextId(), new Shape(inputArray), inputArray.GetValueType(), MemorySegment.ReadOnly, inputArray);

                        if (paramValue is IArrayBuffer inputBuffer)
                        {
                            firstInputBuffer = inputBuffer;
                            break;
                        }
                        // Anything else, including a required input with nothing found, ends
                        // resolution with an exception.
                        throw new DrarelixException("Unable to resolve input socket as ArrayBuffer");
                    #endregion
                    case OutputSocketParameter osp:
                        #region Output socket parameter
                        // Shape and type expressions are evaluated before the condition, so both
                        // must evaluate even for an output the condition then skips.
                        Shape shapeOverride = (Shape)Evaluate(osp.ShapeExpression);
                        ValueType typeOverride = (ValueType)Evaluate(osp.TypeExpression);
                        
                        // An output whose condition is false is skipped entirely: nothing is
                        // bound, globals is not written and it cannot become the returned buffer.
                        if (!string.IsNullOrWhiteSpace(osp.ConditionalExpression) && !(bool)Evaluate(osp.ConditionalExpression))
                            continue;

                        string targetOutput = null;
                        // A PipeReference or string names where the output goes and is cleared so
                        // a new buffer is allocated; otherwise a supplied buffer is kept and the
                        // declared Pipe, if set, names the target.
                        if (paramValue is PipeReference pipeRef)
                        {
                            paramValue = null;
                            targetOutput = pipeRef.Pipe;
                        }
                        else if (paramValue is string paramStr)
                        {
                            paramValue = null;
                            targetOutput = paramStr;
                        }
                        else if (!string.IsNullOrWhiteSpace(osp.Pipe))
                        {
                            targetOutput = osp.Pipe;
                        }

                        if (paramValue == null)
                        {
                            // Allocating needs the shape expression; with neither a shape nor a
                            // supplied buffer there is nothing to build.
                            if (shapeOverride == null)
                                throw new DrarelixException("No output shape is given nor a target buffer.");
                            paramValue = new ArrayBuffer(IdFactory.NextId(), shapeOverride, typeOverride, MemorySegment.Buffer, null);
                            // The expected type is reset to the new buffer's own type, so the type
                            // check below passes for a buffer made here.
                            typeOverride = ((ArrayBuffer)paramValue).Type;
                            SetValue(osp.Name, paramValue);
                        }

                        // For a view the expected shape becomes the view's own shape, so the shape
                        // check compares the view with itself.
                        if (paramValue is ArrayBufferView abv)
                            shapeOverride = abv.Shape;

                        var output = (IArrayBuffer)paramValue;
                        if (!string.IsNullOrWhiteSpace(osp.RateExpression))
                            output.DataRateFactor = Convert.ToDouble(Evaluate(osp.RateExpression));

                        // Shapes are compared through CompareShapeTrim, so two shapes that differ
                        // only in what Trim removes still match.
                        if (shapeOverride != null && !CompareShapeTrim(shapeOverride, output.Shape))
                            throw new DrarelixException($"Invalid output shape {output.Shape}. Expected shape {shapeOverride}.");
                        if (typeOverride != output.Type)
                            throw new DrarelixException($"Invalid output type {output.Type}. Expected type {typeOverride}.");
                        // Writing the output under its pipe name is what lets later inputs find it
                        // through globals.
                        if (globals != null && targetOutput != null)
                            globals[targetOutput] = output;
                        if (firstOutputBuffer == null)
                            firstOutputBuffer = output;
                        break;
                        #endregion
                    case BoolOptionParameter bop:
                        #region Bool option parameter
                        // Option parameters share one pattern: a missing value gets the declared
                        // default, and a present value is only type-checked and left unconverted.
                        if (paramValue == null)
                        {
                            SetValue(param.Name, bop.DefaultValue);
                        }
                        else if (!(paramValue is bool))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be a boolean.");
                        }
                        break;
                    #endregion
                    case Int32OptionParameter iop:
                        #region Int32 option parameter
                        if (paramValue == null)
                        {
                            SetValue(param.Name, iop.DefaultValue);
                        }
                        else if (!(paramValue is int || paramValue is short || paramValue is byte))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be an int32.");
                        }
                        break;
                    #endregion
                    case DoubleOptionParameter dop:
                        #region Double option parameter
                        if (paramValue == null)
                        {
                            SetValue(param.Name, dop.DefaultValue);
                        }
                        else if (!(paramValue is double || paramValue is float || paramValue is int || paramValue is short || paramValue is byte))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be an float64.");
                        }
                        break;
                    #endregion
                    case StringOptionParameter sop:
                        #region String option parameter
                        if (paramValue == null)
                        {
                            SetValue(param.Name, sop.DefaultValue);
                        }
                        else if (!(paramValue is string))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be a string.");
                        }
                        break;
                    #endregion
                    case HiddenParameter hp:
                        #region Hidden parameter
                        // A hidden parameter is always evaluated, replacing any value the caller
                        // supplied.
                        paramValue = Evaluate(hp.Expression);
                        SetValue(param.Name, paramValue);
                        break;
                    #endregion
                    case LazyParameter lp:
                        #region Lazy parameter
                        // The expression is stored unevaluated inside a LazyExpression, also
                        // replacing any supplied value.
                        SetValue(param.Name, new LazyExpression(lp.Expression));
                        break;
                    #endregion
                    case ShapeOptionParameter sop:
                        #region Shape option parameter
                        if (paramValue == null)
                        {
                            SetValue(param.Name, sop.DefaultValue);
                        }
                        else if (!(paramValue is Shape))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be a shape.");
                        }
                        break;
                    #endregion
                    case RegularizerOptionParameter rop:
                        #region Regularizer option parameter
                        if (paramValue == null)
                        {
                            // A missing regularizer is built from the declared L1 and L2 defaults.
                            SetValue(param.Name, new Regularizer(rop.DefaultL1, rop.DefaultL2));
                        }
                        else if (!(paramValue is Regularizer))
                        {
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be a Regularizer.");
                        }
                        break;
                    #endregion
                    case HandleParameter hp:
                        #region Handle parameter
                        // The size must evaluate to an int exactly; a double such as 16.0 fails
                        // the is-int test. A size of 16 gives a Static Int8 buffer of Shape(16).
                        var evaluated = Evaluate(hp.SizeExpression);
                        int size;
                        if (evaluated is int sizeOf)
                            size = sizeOf;
                        else
                            throw new DrarelixException("handle size must evaluate to an int");

                        var handle = new ArrayBuffer(IdFactory.NextId(), new Shape(size), ValueType.Int8, MemorySegment.Static);
                        SetValue(param.Name, handle);
                        break;
                    #endregion
                    case DataSetParameter dsp:
                        #region DataSet
                        // With an array supplied only the shape expression is checked, so that
                        // expression must evaluate even when the data is already present.
                        if (paramValue is Array)
                        {
                            //make sure shape expression can be evaluated before exiting (for the fitting process)
                            if (!(Evaluate(dsp.ShapeExpression) is Shape))
                                throw new DrarelixException("<DataSet> conditional attribute must evaluate to a Shape.");
                            break;
                        }

                        // In quick mode a DataSet without data is left unbound instead of raising.
                        if (quick)
                            break;

                        if (!string.IsNullOrWhiteSpace(dsp.ConditionalExpression))
                        {
                            var exprVal = Evaluate(dsp.ConditionalExpression);
                            bool val;
                            if (exprVal is bool valb)
                                val = valb;
                            else
                                throw new DrarelixException("<DataSet> conditional attribute must evaluate to a boolean.");
                            if (!val)
                            {
                                SetValue(param.Name, null); //insert null in order to know the parameter was processed
                                break;
                            }
                        }

                        // A DataSet without data resolves only when its condition is false; with a
                        // true condition or none, it raises.
                        throw new DrarelixException("Unable to resolve DataSet " + param.Name + ".");
                    #endregion
                    case ExternalParameter ep:
                        #region External
                        // continue and break act the same here since nothing follows the switch in
                        // the loop body.
                        if (quick)
                            continue;
                        if (!string.IsNullOrWhiteSpace(ep.ConditionalExpression))
                        {
                            var exprVal = Evaluate(ep.ConditionalExpression);
                            bool val;
                            if (exprVal is bool valb)
                                val = valb;
                            else
                                throw new DrarelixException("<External> conditional attribute must evaluate to a boolean.");
                            if (!val)
                            {
                                SetValue(param.Name, null); //insert null in order to know the parameter was processed
                                break;
                            }
                        }

                        // The ComputedConstant receives the execute callback, this parser, the
                        // arguments as an array and a ReadOnly Float32 buffer built with an empty
                        // Shape.
                        var ab = new ArrayBuffer(IdFactory.NextId(), new Shape(), ValueType.Float32, MemorySegment.ReadOnly);
                        SetValue(param.Name,
                            new ComputedConstant(ep.Execute, this, ep.Arguments.ToArray(), ab));
                        break;
                    #endregion
                    case LayerParameter l:
                        #region Layer
                        // A layer argument is only checked for type, not transformed.
                        if (!(paramValue is TensorFlowLayer))
                            throw new DrarelixException("Argument for parameter " + param.Name + " must be a TensorFlowLayer.");
                        break;
                    #endregion
                    case ReturnSocketParameter rsp:
                        #region Return socket parameter
                        // Return sockets need no binding and are passed over.
                        continue;
                    #endregion
                    default:
                        // Any other parameter subclass stops resolution with its name in the
                        // exception.
                        throw new NotImplementedException(param.Name);
                }
            }

            // A NaN output rate is replaced by the rate of the input held in firstInputBuffer;
            // with no input or no output the rate is left as it is.
            if (firstInputBuffer != null && firstOutputBuffer != null)
            {
                if (double.IsNaN(firstOutputBuffer.DataRateFactor))
                    firstOutputBuffer.DataRateFactor = firstInputBuffer.DataRateFactor;
            }
            return firstOutputBuffer;

            // Trims clones rather than the arguments, so neither the expected shape nor the
            // buffer's shape is changed by the comparison; equality is Shape's == operator.
            static bool CompareShapeTrim(Shape a, Shape b)
            {
                a = a.Clone();
                b = b.Clone();
                a.Trim();
                b.Trim();
                return a == b;
            }
        }

        /// <summary>
        /// Evaluates each contract in order against the parser's current values and stops at the
        /// first failure; a null list checks nothing.
        /// </summary>
        public void CheckContracts(IEnumerable<Contract> contracts)
        {
            if (contracts == null)
                return;

            foreach (var contract in contracts)
                switch (contract)
                {
                    case ExpressionContract expressionContract:
                        // Equals with true passes only a boxed bool true; a result such as 1 or
                        // the string "true" fails the contract.
                        if (!Equals(Evaluate(expressionContract.Expression), true))
                            throw new AssertException(InterpolateString(expressionContract.Message));
                        break;
                    default:
                        // Any contract other than an ExpressionContract is rejected instead of
                        // being ignored.
                        throw new ArgumentException("Unknown contract type");
                }
        }
    }
}
