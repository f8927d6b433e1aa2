/*
 * Rewrites the statement lists of dynamic functions in place: it inlines single-iteration loops,
 * drops linear activations and folds a read-only per-channel Mul that follows a Conv1D.Flat or
 * DotT call into that call's weights. Each removal records in _replacements that one buffer now
 * stands for another. Argument values, parser contexts, variable lists and parameter assignments
 * are then rewritten through that map. Optimize repeats full passes over all functions until a
 * pass records no new mapping. MergeConstants runs one pass that also swaps each constant buffer
 * for an earlier one with equal contents. The map is never cleared, so it carries over between
 * functions and calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.CompilerService;

public class Optimizer : StatementTraverser
{
    /// <summary>
    /// Maps a removed buffer or iterator to the expression that now stands for it;
    /// SimplifyExpression returns the mapped value without looking it up again.
    /// </summary>
    private readonly Dictionary<IExpression, IExpression> _replacements;
    /// <summary>
    /// Constant buffers seen while merging, bucketed by content hash; a bucket never holds two
    /// buffers with equal contents, since an equal one is returned instead of added.
    /// </summary>
    private readonly Dictionary<int, List<IArrayBuffer>> _constants;

    /// <summary>
    /// Set by ReplaceExpression whenever a new mapping is recorded; Optimize keeps looping while a
    /// pass sets it.
    /// </summary>
    private bool _requestAnotherPass;
    /// <summary>
    /// Set by MergeConstants and cleared only at the start of Optimize, so it stays on after
    /// MergeConstants until the next Optimize.
    /// </summary>
    private bool _mergeConstants;
    private Optimizations _optimizations;

    public Optimizer(Optimizations optimizations)
    {
        _replacements = new Dictionary<IExpression, IExpression>();
        _constants = new Dictionary<int, List<IArrayBuffer>>();
        _optimizations = optimizations;
    }

    #region Public methods

    public void Optimize(IEnumerable<DynamicFunction> functions)
    {
        _mergeConstants = false;
        var pass = 0;

        // A mapping recorded partway through reaches statements and functions already visited only
        // on a later pass; the loop ends once a whole pass adds no mapping.
        do
        {
            pass++;
            _requestAnotherPass = false;

            foreach (var function in functions)
            {
                TraverseFunction(function);
            }
        }
        while (_requestAnotherPass);
    }

    public void MergeConstants(IEnumerable<DynamicFunction> functions)
    {
        // Runs exactly one pass, even if that pass records new mappings.
        _mergeConstants = true;

        foreach (var function in functions)
        {
            TraverseFunction(function);
        }
    }

    #endregion Public methods

    #region DynamicFunction merges

    /// <summary>
    /// Folds a Mul directly after a Conv1D.Flat call into the convolution weights when the Mul's
    /// "a" is the convolution output, weight and scale are read-only, and the scale length equals
    /// weight.Shape[2]. Any argument that is not an ArrayBuffer leaves the statements unchanged.
    /// </summary>
    private void MergeConv1DMul(IList<IStatement> statements, ref int index)
    {
        // A merge needs a statement after index; the last statement has no successor.
        if (index >= statements.Count - 1)
        {
            return;
        }

        if (statements[index] is FunctionCall call && call.Function.Name == "Core.Layers.Conv1D.Flat")
        {
            if (call.GetArgument("output").Value is not ArrayBuffer output)
            {
                return;
            }

            if (call.GetArgument("weight").Value is not ArrayBuffer weight)
            {
                return;
            }

            if (statements[index + 1] is FunctionCall next && next.Function.Name == "Core.Math.Mul")
            {
                if (next.GetArgument("output").Value is not ArrayBuffer newOutput)
                {
                    return;
                }

                if (next.GetArgument("a").Value is not ArrayBuffer input)
                {
                    return;
                }

                if (next.GetArgument("b").Value is not ArrayBuffer scale)
                {
                    return;
                }

                if (output == input &&
                    weight.Segment == MemorySegment.ReadOnly &&
                    scale.Segment == MemorySegment.ReadOnly &&
                    weight.Shape.Count == 3 &&
                    scale.Shape.Count == 1 &&
                    weight.Shape[2] == scale.Shape[0])
                {
                    // The Mul's output is mapped to the convolution output, so statements that
                    // read the Mul result read the convolution result instead.
                    statements.Remove(next);

                    // Stepping back makes the caller's i++ land on the convolution again, so a
                    // further Mul now following it can also be folded; at index 0 no step is
                    // taken.
                    if (index > 0)
                    {
                        index--;
                    }

                    ReplaceExpression(newOutput, output);

                    var shape0 = weight.Shape[0];
                    var shape1 = weight.Shape[1];
                    var shape2 = weight.Shape[2];

                    // Every weight element (j, i, k), with j up to Shape[2], is multiplied by
                    // scale[j]; e.g. Shape [2,3,4] with scale length 4 updates all 24 elements,
                    // those with j = 1 by scale[1]. dynamic lets the multiply work for whatever
                    // element type the arrays hold.
                    for (var j = 0; j < shape2; j++)
                    {
                        for (var i = 0; i < shape1; i++)
                        {
                            for (var k = 0; k < shape0; k++)
                            {
                                dynamic temp = weight.InitValues.GetValue(j, i, k);
                                temp *= (dynamic)scale.InitValues.GetValue(j);

                                weight.InitValues.SetValue(temp, j, i, k);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same fold as MergeConv1DMul, for a DotT call whose "a" is a rank-2 read-only weight with
    /// Shape[1] equal to the scale length.
    /// </summary>
    private void MergeDotMul(IList<IStatement> statements, ref int index)
    {
        if (index >= statements.Count - 1)
        {
            return;
        }

        if (statements[index] is FunctionCall call && call.Function.Name == "Core.Math.DotT")
        {
            if (call.GetArgument("output").Value is not ArrayBuffer output)
            {
                return;
            }

            if (call.GetArgument("a").Value is not ArrayBuffer weight)
            {
                return;
            }

            if (statements[index + 1] is FunctionCall next && next.Function.Name == "Core.Math.Mul")
            {
                if (next.GetArgument("output").Value is not ArrayBuffer newOutput)
                {
                    return;
                }

                if (next.GetArgument("a").Value is not ArrayBuffer input)
                {
                    return;
                }

                if (next.GetArgument("b").Value is not ArrayBuffer scale)
                {
                    return;
                }

                if (output == input &&
                    weight.Segment == MemorySegment.ReadOnly &&
                    scale.Segment == MemorySegment.ReadOnly &&
                    weight.Shape.Count == 2 &&
                    scale.Shape.Count == 1 &&
                    weight.Shape[1] == scale.Shape[0])
                {
                    statements.Remove(next);

                    if (index > 0)
                    {
                        index--;
                    }

                    ReplaceExpression(newOutput, output);

                    var shape0 = weight.Shape[0];
                    var shape1 = weight.Shape[1];

                    // Each element (j, i) is multiplied by scale[j]; e.g. Shape [5,3] with scale
                    // [2,1,0.5] updates 15 elements, doubling the five with j = 0 and halving the
                    // five with j = 2.
                    for (var j = 0; j < shape1; j++)
                    {
                        dynamic s = scale.InitValues.GetValue(j);

                        for (var i = 0; i < shape0; i++)
                        {
                            dynamic temp = weight.InitValues.GetValue(j, i);
                            temp *= s;

                            weight.InitValues.SetValue(temp, j, i);
                        }
                    }
                }
            }
        }
    }

    #endregion DynamicFunction merges

    #region DynamicFunction optimizations

    /// <summary>
    /// Drops an Activation call whose activation argument is the string constant "linear" and maps
    /// its output to its input. A non-string argument gives a null name and no change, and input
    /// and output must be ArrayBuffer or the casts throw.
    /// </summary>
    private void RemoveLinearActivations(IList<IStatement> statements, ref int index)
    {
        // index can equal Count when RemoveLoopStatement just removed an empty-bodied loop that
        // was the only statement.
        if (index >= statements.Count)
        {
            return;
        }

        if (statements[index] is FunctionCall call && call.Function.Name == "Core.Layers.Activation")
        {
            var activationNameArg = call.GetArgument("activation").Value as StringConstant;
            var activationName = activationNameArg?.StringValue;

            if (activationName == "linear")
            {
                var input = (ArrayBuffer)call.GetArgument("input").Value;
                var output = (ArrayBuffer)call.GetArgument("output").Value;

                ReplaceExpression(output, input);

                statements.Remove(call);

                if (index > 0)
                {
                    index--;
                }
            }
        }
    }

    /// <summary>
    /// Inlines loops that run exactly once. Iterators are replaced by their source buffers, and the
    /// body statements are placed where the loop stood.
    /// </summary>
    private void RemoveLoopStatement(IList<IStatement> statements, ref int index)
    {
        if (statements[index] is LoopStatement loop)
        {
            if (loop.Count == 1)
            {
                // position is taken before index is stepped back, so the body lands exactly where
                // the loop stood.
                var position = index;
                statements.Remove(loop);

                if (index > 0)
                {
                    index--;
                }

                // These mappings also request another pass, so inlined statements the walk has
                // already stepped past are rewritten next time.
                foreach (var iterator in loop.Iterators)
                {
                    ReplaceExpression(iterator, iterator.Source);
                }

                foreach (var stat in loop.Body)
                {
                    statements.Insert(position++, stat);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first-seen ArrayBuffer whose initial values equal this one's, or registers this
    /// buffer and returns it. The hash picks a bucket and ElementEquals settles collisions, so
    /// buffers that share a hash but not their contents both stay. Non-ArrayBuffer expressions and
    /// buffers without initial values pass through.
    /// </summary>
    private IExpression MergeEqualConstantBuffers(IExpression expression)
    {
        if (expression is ArrayBuffer buffer)
        {
            if (buffer.InitValues != null)
            {
                var hash = buffer.InitValues.GetContentHashCode();

                if (_constants.TryGetValue(hash, out var list))
                {
                    var found = list.SingleOrDefault(x => x.InitValues.ElementEquals(buffer.InitValues));

                    if (found != null)
                    {
                        return found;
                    }

                    list.Add(buffer);
                }
                else
                {
                    _constants.Add(hash, new List<IArrayBuffer> { buffer });
                }
            }
        }

        return expression;
    }

    /// <summary>
    /// Repeating an identical mapping records nothing and requests no pass, which is what lets
    /// Optimize's loop end.
    /// </summary>
    private void ReplaceExpression(IExpression what, IExpression with)
    {
        _replacements.TryGetValue(what, out var found);

        if (found != with)
        {
            _replacements.Add(what, with);
            _requestAnotherPass = true;
        }
    }

    #endregion DynamicFunction optimizations

    #region StatementTraverser overrides

    protected override void TraverseFunction(DynamicFunction function)
    {
        base.TraverseFunction(function);

        OptimizeFunction(function);
    }

    private void OptimizeFunction(DynamicFunction function)
    {
        OptimizeStatement(function.Body);

        // Every mapping recorded so far, including those from earlier functions, is applied to
        // this function's variables.
        foreach (var replacement in _replacements)
        {
            function.Variables.Replace(replacement.Key, replacement.Value);
        }

        // A parameter whose buffer was mapped takes the replacement, which is moved to the stack
        // segment; the cast requires that replacement to be an IArrayBuffer.
        foreach (var parameter in function.Parameters)
        {
            if (_replacements.TryGetValue(parameter.Assignment, out var found))
            {
                parameter.Assignment = (IArrayBuffer)found;
                parameter.Assignment.Segment = MemorySegment.Stack;
            }
        }
    }

    /// <summary>
    /// Points each parser-context entry that holds a mapped buffer at its replacement before the
    /// base traversal.
    /// </summary>
    protected override void TraverseStatement(FunctionCall call)
    {
        var context = call.ParserContext?.Values;

        if (context != null)
        {
            // ToArray copies the entries first, because assigning into the dictionary while
            // enumerating it would throw.
            foreach (var pair in context.ToArray())
            {
                if (pair.Value is IArrayBuffer buffer)
                {
                    if (_replacements.TryGetValue(buffer, out var found))
                    {
                        context[pair.Key] = found;
                    }
                }
            }
        }

        base.TraverseStatement(call);
    }

    #endregion StatementTraverser overrides

    /// <summary>
    /// A recorded mapping wins and is returned as is; only when it is absent, and only during
    /// MergeConstants, is a constant swapped for an equal earlier buffer.
    /// </summary>
    private IExpression SimplifyExpression(IExpression expression)
    {
        if (_replacements.TryGetValue(expression, out var result))
        {
            return result;
        }

        if (_mergeConstants)
        {
            expression = MergeEqualConstantBuffers(expression);
        }

        return expression;
    }

    /// <summary>
    /// Loop bodies are optimized before the loop itself is considered, so inner single-iteration
    /// loops collapse first. The rewrites below may remove or insert statements and move i by
    /// reference, so each one works on the current position, not on the statement captured above.
    /// </summary>
    private void OptimizeStatement(IList<IStatement> statements)
    {
        for (var i = 0; i < statements.Count; i++)
        {
            var statement = statements[i];

            switch (statement)
            {
                case LoopStatement loop:
                {
                    OptimizeStatement(loop.Body);
                    break;
                }
                case FunctionCall call:
                {
                    foreach (var arg in call.Arguments)
                    {
                        arg.Value = SimplifyExpression(arg.Value);
                    }
                    break;
                }
            }

            RemoveLoopStatement(statements, ref i);
            RemoveLinearActivations(statements, ref i);

            // The weight folds, which change constant data, run only under Optimizations.Default;
            // loop inlining and linear-activation removal run in every pass.
            if (_optimizations.HasFlag(Optimizations.Default))
            {
                MergeDotMul(statements, ref i);
                MergeConv1DMul(statements, ref i);
            }
        }
    }
}
