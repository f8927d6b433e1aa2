/*
 * Adds run-time checks of quantization error to a compiled program by walking every statement
 * reachable from the output scope's function body. A call to a function with no body of its own
 * gets two new statements right after it: a shadow call on float shadow buffers and a call to the
 * "Core.Base.QError" unit comparing the two outputs. Calls to a DynamicFunction instead get extra
 * "_"-prefixed parameters bound to shadow arguments, and its body is then walked once. Quantize
 * calls map their output to their input, so later shadow calls read data that was never quantized.
 * All passes share _shadowBuffers, the map from each original expression to its shadow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.CompilerService;




public class QErrorCheckInjector
{
    /// <summary>
    /// The unit resolved as "Core.Base.QError"; its parameters and function are used for every
    /// inserted check.
    /// </summary>
    private FunctionUnit _check;
    /// <summary>
    /// Functions already walked, so a function reached by many calls has its body changed only
    /// once.
    /// </summary>
    private HashSet<object> _done;
    private ObjectFileFactory _obj;
    /// <summary>
    /// Maps each original expression to the expression that shadow calls use in its place; filled
    /// lazily and by Quantize calls.
    /// </summary>
    private Dictionary<IExpression, IExpression> _shadowBuffers;
    /// <summary>
    /// Shadow parameters already declared, so later calls bind to them instead of declaring again.
    /// </summary>
    private HashSet<object> _shadowParams = new HashSet<object>();

    private QErrorCheckInjector(IUnitLibrary unitLibrary, ObjectFileFactory obj)
    {
        _done = new HashSet<object>();
        _check = unitLibrary.ResolveUnit<FunctionUnit>("Core.Base.QError");
        _shadowBuffers = new Dictionary<IExpression, IExpression>();
        _obj = obj;
    }

    /// <summary>
    /// Builds one injector, so the visited set and shadow map are shared across the whole walk, and
    /// changes the bodies in place.
    /// </summary>
    public static void Inject(ObjectFileFactory obj, IUnitLibrary unitLibrary)
    {
        var q = new QErrorCheckInjector(unitLibrary, obj);
        q.TraverseFunction(obj.OutputScope);
    }

    private void TraverseFunction(DynamicFunction function)
    {
        if (!_done.Add(function)) {
            return;
        }


        TraverseBody(function.Body);
    }

    /// <summary>
    /// Returns a cached shadow when one exists. An ArrayBuffer gets a new buffer with the same
    /// shape, segment and initial values; QDyn16 becomes Float32, other types stay. An
    /// IteratorParameter gets a new iterator from the same owner over the shadow of its source. Any
    /// other expression, such as a constant, is returned unchanged and shared by both calls.
    /// </summary>
    private IExpression GetOrCreateShadowExpression(IExpression expression)
    {
        if (_shadowBuffers.TryGetValue(expression, out var sbuf)) {
            return sbuf;
        }
        if (expression is ArrayBuffer arr) {
            var type = arr.Type;
            if (type == ValueType.QDyn16) {
                type = ValueType.Float32;
            }
            var sarr = new ArrayBuffer(arr.Id + 1000, arr.Shape, type, arr.Segment, arr.InitValues, null); ;
            _shadowBuffers.Add(expression, sarr);
            return sarr;
        }
        if (expression is IteratorParameter it) {
            var src = GetOrCreateShadowExpression(it.Source);
            var sit = it.Owner.CreateIteratorParameter((IArrayBuffer)src, it.Step, it.IsReadonly, it.Element, it.Reversed);
            _shadowBuffers.Add(it, sit);
            return sit;
        }
        return expression;
    }

    /// <summary>
    /// The called function must have exactly one Output parameter, or Single throws; its buffer is
    /// found by name in the call's parser context.
    /// </summary>
    private IArrayBuffer GetOutput(FunctionCall call)
    {
        string name = call.Function.Parameters.Single(x => x.Attributes.HasFlag(ParameterAttributes.Output)).Name;
        return (IArrayBuffer)call.ParserContext.GetValue(name);
    }

    private void TraverseBody(IList<IStatement> body)
    {
        // The index is advanced past each inserted statement, so a body [A] becomes [A, A',
        // check(A.out, A'.out)] and the new calls are not visited again.
        for (var i = 0; i < body.Count; i++) {
            if (body[i] is LoopStatement loop) {
                TraverseBody(loop.Body);
            } else if (body[i] is FunctionCall call) {
                // Shadow and check calls carry this flag, so they never get shadows of their own.
                if (call.CallAttributes.HasFlag(FunctionCallAttributes.NoQuantization)) {
                    continue;
                }
                if (call.Function.Name == "Core.Base.Quantize") {
                    var output = call.GetArgument("output").Value as IExpression;
                    var input = call.GetArgument("input").Value as IExpression;
                    // Later shadow calls read the unquantized input wherever the quantized output
                    // is used; Add throws if that output was already mapped.
                    _shadowBuffers.Add(output, input);
                } else if (call.Function.Name == "Core.Base.Dequantize") {
                } else {
                    if (call.Function is DynamicFunction func) {
                        // Shadow parameters are set up before the body is walked, so calls inside
                        // it find their parameter buffers already in the shadow map.
                        ShadowCopyArgumentsAndParameters(call);
                        TraverseFunction(func);
                    } else {
                        var scall = CreateShadowCall(call);
                        body.Insert(++i, scall);
                        var output = GetOutput(call);
                        var soutput = GetOutput(scall);
                        var check = CreateCompareCall(output, soutput);
                        body.Insert(++i, check);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Works on a snapshot of the parameters because new ones are declared while looping. Each
    /// parameter must be assigned a stack buffer, or a plain Exception is thrown. A function
    /// already walked reuses its "_" parameter found by name, and only the new argument binding
    /// changes.
    /// </summary>
    private void ShadowCopyArgumentsAndParameters(FunctionCall call)
    {
        var func = call.Function;
        var declared = _done.Contains(func);
        foreach (var param in func.Parameters.ToList()) {
            if (_shadowParams.Contains(param)) {
                continue;
            }
            var ca = call.GetArgument(param.Name);
            var sarg = (GetOrCreateShadowExpression(ca.Value));
            var parg = param.Assignment;
            if (parg == null || parg.Segment != MemorySegment.Stack) {
                throw new Exception();
            }
            var pparg = (IArrayBuffer)GetOrCreateShadowExpression(param.Assignment);
            var sparam = declared
                ? func.Parameters.First(x => x.Name == "_" + pparg.Name)
                : func.DeclareParameter("_" + pparg.Name, param.Attributes);
            _shadowParams.Add(sparam);
            sparam.Assignment = pparg;
            sparam.Assignment.Segment = MemorySegment.Stack;
            call.BindArgument(sparam.Name, sarg);
        }
    }

    /// <summary>
    /// Copies every value of the original call's context, with buffers swapped for their shadows.
    /// Each original buffer with initial values is given a cloned array, so it no longer shares
    /// that array with its shadow.
    /// </summary>
    private FunctionCall CreateShadowCall(FunctionCall call)
    {
        var parser = new ImunitExpressionParser(_obj.IdFactory);
        foreach (var val in call.ParserContext.Values) {
            if (val.Value is IArrayBuffer arg) {
                var sexpr = GetOrCreateShadowExpression(arg);
                parser.SetValue(val.Key, sexpr);
                if (arg.InitValues != null) {
                    arg.InitValues = (Array)arg.InitValues.Clone();
                }
            } else {
                parser.SetValue(val.Key, val.Value);
            }
        }
        var shcall = new FunctionCall(call.Function, parser);
        shcall.CallAttributes |= FunctionCallAttributes.NoQuantization;
        shcall.BindArguments(parser.Values);
        return shcall;
    }

    /// <summary>
    /// Binds the quantized buffer as "input" and the shadow as "expected" and resolves them against
    /// the QError parameters before the call is built.
    /// </summary>
    private FunctionCall CreateCompareCall(IArrayBuffer quantized, IArrayBuffer expected)
    {
        var parser = new ImunitExpressionParser(_obj.IdFactory);
        parser.SetValues(new Dictionary<string, object> { { "input", quantized }, { "expected", expected } });
        parser.Resolve(_check.Parameters, new Variables(), false);
        var callcheck = new FunctionCall(_check.Function, parser);
        callcheck.CallAttributes |= FunctionCallAttributes.NoQuantization;
        callcheck.BindArguments(parser.Values);
        return callcheck;
    }

}
