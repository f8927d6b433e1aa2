/*
 * Walks a function depth-first: each statement in order, each call's arguments and iterator
 * sources, then the body of the called function. Overloads dispatch on the run-time type, and
 * subclasses override the hooks they need; the ITensor hook does nothing by default. A set of the
 * functions on the current descent keeps recursive calls from looping. Unknown function or
 * statement kinds throw InvalidOperationException, while expressions other than tensors and
 * iterators are skipped.
 */
using Drarelix.Viper.Object.Functions;
using System;
using System.Collections.Generic;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.CompilerService
{
    public abstract class StatementTraverser
    {
        /// <summary>
        /// Holds the functions entered on the current descent; removing them on the way out lets
        /// sibling calls enter the same function again.
        /// </summary>
        private readonly HashSet<Function> functionsInProgress = new HashSet<Function>();
        protected virtual void TraverseFunction(StatementListFunction function)
        {
            foreach (IStatement st in function.Body)
            {
                TraverseStatement(st);
            }
        }

        /// <summary>
        /// A native function has no statement body to walk.
        /// </summary>
        protected virtual void TraverseFunction(NativeFunction function)
        {
        }

        protected virtual void TraverseFunction(Function function)
        {
            switch (function)
            {
                case StatementListFunction statementList:
                    TraverseFunction(statementList);
                    break;
                case NativeFunction nativeFunction:
                    TraverseFunction(nativeFunction);
                    break;
                default:
                    throw new InvalidOperationException("Unknown function type " + function.GetType().Name);
            }
        }


        protected virtual void TraverseStatement(IStatement statement)
        {
            switch (statement)
            {
                case FunctionCall call:
                    TraverseStatement(call);
                    break;
                case LoopStatement loop:
                    TraverseStatement(loop);
                    break;
                case WhileStatement whileLoop:
                    TraverseStatement(whileLoop);
                    break;
                default:
                    throw new InvalidOperationException("Unknown statement type " + statement.GetType().Name);
            }
        }

        protected virtual void TraverseStatement(LoopStatement loop)
        {
            // Iterators are visited before the body they feed.
            foreach (IteratorParameter param in loop.Iterators)
            {
                TraverseExpression(param);
            }
            foreach (IStatement st in loop.Body)
            {
                TraverseStatement(st);
            }
        }

        protected virtual void TraverseStatement(WhileStatement loop)
        {
            // Conditions are walked as function calls, before the body.
            foreach (FunctionCall st in loop.Conditionals)
            {
                TraverseStatement(st);
            }
            foreach (IStatement st in loop.Body)
            {
                TraverseStatement(st);
            }
        }

        protected virtual void TraverseStatement(FunctionCall call)
        {
            foreach (CallArgument param in call.Arguments)
            {
                TraverseExpression(param.Value);
            }
            // This also descends into the called function, so a function reached through several
            // calls is visited again each time. A function already being traversed further up is
            // not entered again.
            if (!functionsInProgress.Add(call.Function))
            {
                return;
            }
            try
            {
                // The finally block removes the function even if the walk throws, so the set holds
                // only the current descent.
                TraverseFunction(call.Function);
            }
            finally
            {
                functionsInProgress.Remove(call.Function);
            }
        }
        protected virtual void TraverseExpression(ITensor expression)
        {
        }

        protected virtual void TraverseExpression(IteratorParameter expression)
        {
            // An iterator is visited through its source, which may be a tensor or another
            // iterator.
            TraverseExpression(expression.Source);
        }

        protected virtual void TraverseExpression(IExpression expression)
        {
            switch (expression)
            {
                case ITensor tensor:
                    TraverseExpression(tensor);
                    break;
                case IteratorParameter iterator:
                    TraverseExpression(iterator);
                    break;
                default:
                    break;
            }
        }

    }
}
