/*
 * ORs one call-attribute flag into every function call reachable from a factory's init, input and
 * output functions, following dynamic callees and loop bodies. A single visited set spans all
 * three roots. A function shared between them, or the input scope when it is also the output
 * scope, is therefore tagged once. Inline callees throw.
 */
using System;
using System.Collections.Generic;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
    public class CallTagTool
    {
        HashSet<DynamicFunction> _done;
        FunctionCallAttributes _tag;

        /// <summary>
        /// Private, so instances come only from SetTag.
        /// </summary>
        CallTagTool(FunctionCallAttributes tag)
        {
            _tag = tag;
            _done = new HashSet<DynamicFunction>();
        }

        public static void SetTag(ObjectFileFactory factory, FunctionCallAttributes tag)
        {
            var tool = new CallTagTool(tag);

            tool.Traverse(factory.InitScope);
            tool.Traverse(factory.InputScope);
            tool.Traverse(factory.OutputScope);
        }

        private void Traverse(DynamicFunction function)
        {
            if (!_done.Add(function))
                return;

            foreach (var statement in function.Body)
                Traverse(statement);
        }

        private void Traverse(IStatement statement)
        {
            switch (statement)
            {
                // |= keeps the attributes the call already has and adds the tag.
                case FunctionCall call:
                    (call).CallAttributes |= _tag;

                    switch (call.Function)
                    {
                        case DynamicFunction dynamicFunction:
                            Traverse(dynamicFunction);
                            break;
                        case ExternalFunction _:
                            break;
                        case InlineFunction _:
                            throw new NotSupportedException();
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case LoopStatement loop:
                    // Only the statements in the loop body are walked; the loop's iterators are
                    // left alone.
                    foreach (var body in loop.Body)
                        Traverse(body);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(statement));
            }
        }
    }
}
