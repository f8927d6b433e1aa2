/*
 * Inserts Core.Base.QBounds calls after statements that use Float32 buffers in the init, input and
 * output functions, and registers each new call with the unit's C implementation in the object
 * file. Every call that writes a buffer is followed by a check, while other buffers get one the
 * first time they appear in a statement list. Loops get checks for their iterator sources.
 * Constant Float32 buffers are not checked in place: they are collected and checked at the end of
 * the init function.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager;

using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.CompilerService;

public class QBoundsInjector : StatementTraverser
{
    private readonly ImunitExpressionParser _parser;
    /// <summary>
    /// Functions already walked, so a function reached twice is processed once.
    /// </summary>
    private readonly HashSet<object> _done;
    private readonly FunctionUnit _bounds;
    /// <summary>
    /// Constant Float32 buffers found during the walk; a constant used by several calls is listed
    /// once per use.
    /// </summary>
    private readonly List<IArrayBuffer> _constants;
    private readonly ObjectFile _obj;

    private QBoundsInjector(IUnitLibrary unitLibrary, ObjectFile obj)
    {
        _done = new HashSet<object>();
        _parser = new ImunitExpressionParser(null);
        _bounds = unitLibrary.ResolveUnit<FunctionUnit>("Core.Base.QBounds");
        _constants = new List<IArrayBuffer>();
        _obj = obj;
    }

    #region Public methods

    public static void Inject(ObjectFile obj, IUnitLibrary unitLibrary)
    {
        var optimizer = new QBoundsInjector(unitLibrary, obj);

        optimizer.TraverseFunction(obj.InitFunction);
        optimizer.TraverseFunction(obj.InputFunction);

        if (obj.InputFunction != obj.OutputFunction)
        {
            optimizer.TraverseFunction(obj.OutputFunction);
        }

        // Constants are checked only after all three functions are walked, by appending to the
        // init function's body.
        foreach (var constant in optimizer._constants)
        {
            obj.InitFunction.Body.Add(optimizer.AddBoundCheck(constant));
        }
    }

    #endregion Public methods

    /// <summary>
    /// Builds one QBounds call on buffer: it sets "input" on the reused parser, resolves the unit's
    /// parameters and binds the values. It registers the call in _obj.Calls with the unit's single
    /// C implementation, and Single throws if there is none or more than one.
    /// </summary>
    private IStatement AddBoundCheck(IArrayBuffer buffer)
    {
        _parser.SetValue("input", buffer);
        _parser.Resolve(_bounds.Parameters, null, false);

        var call = new FunctionCall(_bounds.Function, _parser);
        call.BindArguments(_parser.Values);

        var impl = ((ExternalFunction)_bounds.Function).Implementations.Single(x => x.Language == Language.C);
        ((IDictionary<FunctionCall, FunctionImplementation>)_obj.Calls).Add(call, impl);

        return call;
    }

    protected override void TraverseFunction(DynamicFunction function)
    {
        if (!_done.Add(function))
        {
            return;
        }

        TraverseBody(function.Body);
    }

    private void TraverseBody(IList<IStatement> body)
    {
        // Buffers already checked in this statement list; each nested loop body starts its own
        // set.
        var hashset = new HashSet<IArrayBuffer>();

        for (var i = 0; i < body.Count; i++)
        {
            var statement = body[i];

            TraverseStatement(statement);

            if (statement is FunctionCall call)
            {
                // Calls flagged NoQuantization get no checks.
                if (!call.CallAttributes.HasFlag(FunctionCallAttributes.NoQuantization))
                {
                    // With a registered implementation, only arguments of its parameters are
                    // examined; an output is checked after every call that writes it, an input
                    // only the first time this list sees it.
                    if (_obj.Calls.TryGetValue(call, out var impl))
                    {
                        foreach (var parameter in impl.Parameters)
                        {
                            var funcParam = parameter.Parameter;

                            if (call.GetArgument(funcParam.Name).Value is IArrayBuffer buffer)
                            {
                                if (buffer.Type == ValueType.Float32)
                                {
                                    if (buffer.InitValues != null)
                                    {
                                        _constants.Add(buffer);
                                    }
                                    else if (funcParam.Attributes.HasFlag(ParameterAttributes.Output) || hashset.Add(buffer))
                                    {
                                        // Insert(++i, …) places the check right after the call,
                                        // after any checks already added for it, and advances i so
                                        // inserted checks are not visited themselves.
                                        body.Insert(++i, AddBoundCheck(buffer));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a registered implementation, every Float32 buffer argument is
                        // checked the first time this list sees it, whether it is read or written.
                        foreach (var arg in call.Arguments)
                        {
                            if (arg.Value is IArrayBuffer buffer && buffer.Type == ValueType.Float32)
                            {
                                if (hashset.Add(buffer))
                                {
                                    body.Insert(++i, AddBoundCheck(buffer));
                                }
                            }
                        }
                    }
                }
            }
            else if (statement is LoopStatement loop)
            {
                // The loop body is handled first, then one check per iterator source is placed
                // after the loop, not deduplicated through hashset.
                TraverseBody(loop.Body);

                foreach (var iterator in loop.Iterators)
                {
                    body.Insert(++i, AddBoundCheck(iterator.Source));
                }
            }
        }
    }
}
