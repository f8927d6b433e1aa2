/*
 * Rewrites the statement lists of functions in place. Loops that run once are inlined, and linear
 * activations and Adds of an all-zero constant are dropped. Under the Default flag, a Mul by a
 * read-only vector is folded into the constant of the DotT or Conv1DFlat call just before it. Each
 * dropped call's output is recorded in _replacements and substituted into later arguments, parser
 * contexts and parameter assignments. Optimize repeats whole passes until one records nothing new.
 * MergeConstants runs a single pass that also collapses tensors with equal initial values into
 * one.
 */
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.CompilerService
{
    public class Optimizer : StatementTraverser
    {
        /// <summary>
        /// Maps a removed call's output, or an inlined iterator, to the expression now standing for
        /// it. Entries live as long as the Optimizer and are looked up one step at a time, never
        /// chained.
        /// </summary>
        Dictionary<IExpression, IExpression> _replacements = new Dictionary<IExpression, IExpression>();
        /// <summary>
        /// Buckets tensors by content hash for MergeEqualConstantBuffers; a list holds only tensors
        /// whose hashes collide but whose contents differ.
        /// </summary>
        Dictionary<int, List<ITensor>> _constants = new Dictionary<int, List<ITensor>>();
        /// <summary>
        /// Set only by ReplaceExpression, when a pass recorded a replacement that statements
        /// already visited have not picked up.
        /// </summary>
        bool _requestAnotherPass;
        bool _mergeConstants;
        Optimizations _optimizations;

        public Optimizer(Optimizations optimizations)
        {
            _optimizations = optimizations;
        }

        public void Optimize(IEnumerable<StatementListFunction> functions)
        {
            _mergeConstants = false;
            int count = 0;
            do
            {
                count++;
                // A replacement reaches only the arguments simplified after it was recorded, so
                // passes repeat until one records nothing. Example: removing an Add maps X to Y,
                // but a call earlier in the list already read X; the next pass turns it into Y.
                _requestAnotherPass = false;
                foreach (StatementListFunction function in functions)
                {
                    TraverseFunction(function);
                }
            } while (_requestAnotherPass);
        }

        public void MergeConstants(IEnumerable<StatementListFunction> functions)
        {
            // One pass with merging switched on; _mergeConstants stays true until Optimize resets
            // it.
            _mergeConstants = true;
            foreach (StatementListFunction function in functions)
            {
                TraverseFunction(function);
            }
        }

        /// <summary>
        /// Drops an Add whose a or b is a tensor with all-zero initial values and points its output
        /// at the other operand's source buffer. a is tested first, so if both are zero the output
        /// maps to b. Example: a = {0, 0, 0} and b = W send the output to W.SourceBuffer.
        /// </summary>
        void RemoveAddZero(IList<IStatement> statements, ref int index)
        {
            if (index >= statements.Count)
                return;
            FunctionCall add = statements[index] as FunctionCall;
            if (add != null && add.Function.Name == "Drarelix.Units.Math.Add")
            {
                ITensor a = add.GetArgument("a").Value as ITensor;
                if (a != null)
                {
                    ITensor b = add.GetArgument("b").Value as ITensor;
                    if (b != null)
                    {
                        if (AllZeroes(a.InitValues))
                        {
                            ITensor output = (ITensor)add.GetArgument("output").Value;
                            ReplaceExpression(output, b.SourceBuffer);
                            statements.Remove(add);
                            // Stepping back makes the caller's i++ land on the statement that slid
                            // into this slot; at index 0 there is no step back. The other rewrites
                            // step back the same way.
                            if (index > 0)
                                index--;
                        }
                        else if (AllZeroes(b.InitValues))
                        {
                            ITensor output = (ITensor)add.GetArgument("output").Value;
                            ReplaceExpression(output, a.SourceBuffer);
                            statements.Remove(add);
                            if (index > 0)
                                index--;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Folds a Mul that directly follows a Conv1DFlat into the conv weights. This needs the
        /// Mul's a to be the conv output, and b to be a read-only vector as long as the third
        /// weight dimension. The Mul is removed, its output maps to the conv output, and the
        /// read-only weights are scaled in place.
        /// </summary>
        void MergeConv1DMul(IList<IStatement> statements, ref int index)
        {
            // A following statement is needed, so the last statement is never a candidate.
            if (index >= statements.Count - 1)
                return;
            FunctionCall conv = statements[index] as FunctionCall;
            if (conv != null && conv.Function.Name == "Drarelix.Units.TensorFlow.Layers.Conv1D.Conv1DFlat")
            {
                ITensor output = conv.GetArgument("output").Value as ITensor;
                if (output != null)
                {
                    ITensor weights = conv.GetArgument("weight").Value as ITensor;
                    if (weights != null)
                    {
                        FunctionCall mul = statements[index + 1] as FunctionCall;
                        if (mul != null && mul.Function.Name == "Drarelix.Units.Math.Mul")
                        {
                            ITensor mulout = mul.GetArgument("output").Value as ITensor;
                            if (mulout != null)
                            {
                                ITensor a = mul.GetArgument("a").Value as ITensor;
                                if (a != null)
                                {
                                    ITensor b = mul.GetArgument("b").Value as ITensor;

                                    if (b != null && output == a &&
                                        weights.Segment == MemorySegment.ReadOnly && b.Segment == MemorySegment.ReadOnly &&
                                        weights.Shape.Count == 3 &&
                                        b.Shape.Count == 1 &&
                                        weights.Shape[2].Size == b.Shape[0].Size)
                                    {
                                        statements.Remove(mul);
                                        if (index > 0)
                                            index--;
                                        ReplaceExpression(mulout, output);

                                        // InitValues takes the Shape[2] index first: k runs over
                                        // Shape[2], l over Shape[1] and m over Shape[0], and each
                                        // element is multiplied by b[k]. Example: with b = {2,
                                        // 0.5}, a weight 4 at k = 1 becomes 2.
                                        int i = (int)weights.Shape[0];
                                        int j = (int)weights.Shape[1];
                                        for (int h = (int)weights.Shape[2], k = 0; k < h; k++)
                                        {
                                            for (int l = 0; l < j; l++)
                                            {
                                                for (int m = 0; m < i; m++)
                                                {
                                                    // dynamic picks the multiply for whatever numeric
                                                    // element type the arrays hold at run time.
                                                    dynamic value = weights.InitValues.GetValue(k, l, m);
                                                    dynamic multiplier = b.InitValues.GetValue(k);
                                                    value *= multiplier;
                                                    weights.InitValues.SetValue(value, k, l, m);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The same fold for a DotT followed by a Mul. The Mul must scale the dot output by a
        /// read-only vector b, and the dot's a must be a read-only matrix whose Shape[1] equals b's
        /// length. The Mul is then removed and a is scaled in place; the dot's own b is not
        /// inspected.
        /// </summary>
        void MergeDotMul(IList<IStatement> statements, ref int index)
        {
            if (index >= statements.Count - 1)
                return;
            FunctionCall dot = statements[index] as FunctionCall;
            if (dot != null && dot.Function.Name == "Drarelix.Units.Math.DotT")
            {
                ITensor dotout = dot.GetArgument("output").Value as ITensor;
                if (dotout != null)
                {
                    ITensor a = dot.GetArgument("a").Value as ITensor;
                    if (a != null)
                    {
                        FunctionCall mul = statements[index + 1] as FunctionCall;
                        if (mul != null && mul.Function.Name == "Drarelix.Units.Math.Mul")
                        {
                            ITensor mulout = mul.GetArgument("output").Value as ITensor;
                            if (mulout != null)
                            {
                                ITensor a2 = mul.GetArgument("a").Value as ITensor;
                                if (a2 != null)
                                {
                                    ITensor b = mul.GetArgument("b").Value as ITensor;

                                    if (b != null && dotout == a2 &&
                                        a.Segment == MemorySegment.ReadOnly && b.Segment == MemorySegment.ReadOnly &&
                                        a.Shape.Count == 2 && b.Shape.Count == 1 &&
                                        a.Shape[1].Size == b.Shape[0].Size)
                                    {
                                        statements.Remove(mul);
                                        if (index > 0)
                                            index--;
                                        ReplaceExpression(mulout, dotout);

                                        // InitValues takes the Shape[1] index first, and row j is
                                        // multiplied by b[j]. Example: b = {3, 1} turns row 0 =
                                        // {1, 2} into {3, 6} and leaves row 1 unchanged.
                                        int i = (int)a.Shape[0];
                                        for (int h = (int)a.Shape[1], j = 0; j < h; j++)
                                        {
                                            dynamic multiplier = b.InitValues.GetValue(j);

                                            for (int k = 0; k < i; k++)
                                            {
                                                dynamic value = a.InitValues.GetValue(j, k);
                                                value *= multiplier;
                                                a.InitValues.SetValue(value, j, k);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An Activation whose activation string is exactly "linear" passes its input through. The
        /// call is removed and its output maps to its input; other strings, or a non-string
        /// argument, leave the call in place.
        /// </summary>
        void RemoveLinearActivations(IList<IStatement> statements, ref int index)
        {
            if (index >= statements.Count)
                return;
            FunctionCall activate = statements[index] as FunctionCall;
            if (activate != null && activate.Function.Name == "Drarelix.Units.TensorFlow.Layers.Activation")
            {
                StringConstant act = activate.GetArgument("activation").Value as StringConstant;
                if (act != null && act.StringValue == "linear")
                {
                    ITensor input = (ITensor)activate.GetArgument("input").Value;
                    ITensor output = (ITensor)activate.GetArgument("output").Value;
                    ReplaceExpression(output, input);
                    statements.Remove(activate);
                    if (index > 0)
                        index--;
                }
            }
        }

        /// <summary>
        /// Inlines a loop that runs once and is not a break scope. Each iterator is replaced by its
        /// source. The body is put in the loop's place, so the statement order is kept.
        /// </summary>
        void RemoveLoopStatement(IList<IStatement> statements, ref int index)
        {
            LoopStatement loop = statements[index] as LoopStatement;
            if (loop != null && loop.Count == 1 && !loop.IsBreakScope)
            {
                int position = index;
                statements.Remove(loop);
                if (index > 0)
                    index--;
                foreach (IteratorParameter param in loop.Iterators)
                {
                    ReplaceExpression(param, param.Source);
                }
                foreach (IStatement st in loop.Body)
                {
                    statements.Insert(position++, st);
                }
            }
        }

        /// <summary>
        /// Returns the first tensor seen with the same initial values, so later references share
        /// it; otherwise it records this tensor and returns it unchanged. A hash hit is confirmed
        /// element by element. A match returns before Add, so each bucket holds one tensor per
        /// content and SingleOrDefault finds at most one.
        /// </summary>
        IExpression MergeEqualConstantBuffers(IExpression expression)
        {
            ITensor buffer = expression as ITensor;
            if (buffer != null && buffer.InitValues != null)
            {
                int hashCode = ArrayExtensions.GetContentHashCode(buffer.InitValues);
                List<ITensor> buckets;
                if (_constants.TryGetValue(hashCode, out buckets))
                {
                    ITensor similarExist = buckets.SingleOrDefault(x => ArrayExtensions.ElementEquals(x.InitValues, buffer.InitValues));
                    if (similarExist != null)
                        return similarExist;
                    buckets.Add(buffer);
                }
                else
                    _constants.Add(hashCode, new List<ITensor> { buffer });
            }
            return expression;
        }
        /// <summary>
        /// Re-recording the same pair does nothing. Mapping what to a different expression than
        /// before makes Dictionary.Add throw ArgumentException.
        /// </summary>
        void ReplaceExpression(IExpression what, IExpression with)
        {
            IExpression alreadyReplaced;
            _replacements.TryGetValue(what, out alreadyReplaced);
            if (alreadyReplaced != with)
            {
                _replacements.Add(what, with);
                _requestAnotherPass = true;
            }
        }

        /// <summary>
        /// Through virtual dispatch, the base walk optimizes each called StatementListFunction and
        /// rewrites call-site parser contexts before this function's own statements are optimized.
        /// </summary>
        protected override void TraverseFunction(StatementListFunction function)
        {
            base.TraverseFunction(function);
            // and then optimize current function
            OptimizeFunction(function);
        }

        void OptimizeFunction(StatementListFunction function)
        {
            OptimizeStatement(function.Body);

            // A replaced assignment is taken only when the replacement is a tensor, and that
            // tensor is then moved to the Stack segment.
            foreach (FunctionParameter parameter in function.Parameters)
            {
                if (parameter.Assignment != null)
                {
                    IExpression repl;
                    if (_replacements.TryGetValue(parameter.Assignment, out repl))
                    {
                        ITensor replacement = repl as ITensor;
                        if (replacement != null)
                        {
                            parameter.Assignment = replacement;
                            replacement.Segment = Object.MemorySegment.Stack;
                        }
                    }
                }
            }
        }

        protected override void TraverseStatement(FunctionCall call)
        {
            var ctx = call.ParserContext?.Values;
            if (ctx != null)
            {
                // Works on a snapshot, so writing ctx[key] does not change the collection being
                // enumerated; swapped tensors keep the table in step with the rewritten arguments.
                foreach (var kvp in ctx.ToArray())
                {
                    ITensor tensor = kvp.Value as ITensor;
                    if (tensor != null)
                    {
                        IExpression replace;
                        if (_replacements.TryGetValue(tensor, out replace))
                            ctx[kvp.Key] = replace;
                    }
                }
            }
            base.TraverseStatement(call);
        }

        /// <summary>
        /// A recorded replacement is returned as is, so it is neither chained nor merged in the
        /// same step.
        /// </summary>
        IExpression SimplifyExpression(IExpression expression)
        {
            IExpression repl;
            if (_replacements.TryGetValue(expression, out repl))
                return repl;

            if (_mergeConstants)
                expression = MergeEqualConstantBuffers(expression);
            return expression;
        }



        /// <summary>
        /// Each statement first has its children or arguments simplified; then every rewrite is
        /// tried at the same index in a fixed order. After a removal steps i back, the rewrites
        /// left in that iteration look at the previous statement.
        /// </summary>
        void OptimizeStatement(IList<IStatement> statements)
        {
            for (int i = 0; i < statements.Count; i++)
            {
                IStatement statement = statements[i];

                switch (statement)
                {
                    case WhileStatement @while:
                        // ToList makes a new list, so argument rewrites inside the conditions take
                        // effect but removals there do not reach the while statement.
                        OptimizeStatement(@while.Conditionals.Cast<IStatement>().ToList());
                        OptimizeStatement(@while.Body);
                        break;

                    case LoopStatement @for:
                        OptimizeStatement(@for.Body);
                        break;

                    case FunctionCall call:
                        foreach (var param in call.Arguments)
                        {
                            param.Value = SimplifyExpression(param.Value);
                        }
                        break;
                }

                RemoveLoopStatement(statements, ref i);
                RemoveLinearActivations(statements, ref i);
                RemoveAddZero(statements, ref i);
                if (_optimizations.HasFlag(Optimizations.Default))
                {
                    MergeDotMul(statements, ref i);
                    MergeConv1DMul(statements, ref i);
                }
            }
        }

        private static bool AllZeroes(Array array)
        {
            if (array == null)
                return false;
            foreach (var value in array)
            {
                if (Convert.ToDouble(value) != 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
