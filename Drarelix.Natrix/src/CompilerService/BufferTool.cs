/*
 * Walks the call graph from a function and collects every buffer the generated code needs storage
 * for: the source buffers of array-buffer call arguments, the sources of loop iterators and the
 * buffers of assigned parameters. Computed-constant arguments are recorded and swapped in place
 * for their backing buffer, so later stages see a plain buffer. Each dynamic function is visited
 * once, so a repeated or recursive call ends the walk.
 */
using System;
using System.Collections.Generic;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
    public class BufferTool
    {
        /// <summary>
        /// Functions already visited; when Add returns false, Traverse stops re-entering that
        /// function.
        /// </summary>
        private readonly HashSet<DynamicFunction> _done;

        /// <summary>
        /// Filled by Traverse and read by the caller afterwards; as a set it drops buffers that
        /// several calls share.
        /// </summary>
        public readonly HashSet<IArrayBuffer> Allocated;
        public readonly HashSet<ComputedConstant> ComputedConstants;

        public BufferTool()
        {
            _done = new HashSet<DynamicFunction>();
            Allocated = new HashSet<IArrayBuffer>();
            ComputedConstants = new HashSet<ComputedConstant>();
        }

        public void Traverse(DynamicFunction function)
        {
            if (!_done.Add(function))
                return;

            foreach (var statement in function.Body)
                Traverse(statement);

            // Parameters are handled after the body, and only those with an Assignment add a
            // buffer.
            foreach (var parameter in function.Parameters)
            {
                if (parameter.Assignment != null)
                {
                    Allocated.Add(parameter.Assignment.SourceBuffer);
                }
            }
        }

        private void Traverse(IStatement statement)
        {
            switch (statement)
            {
                case FunctionCall call:
                    foreach (var arg in call.Arguments)
                    {
                        if (arg.Value is IArrayBuffer buffer)
                            Allocated.Add(buffer.SourceBuffer);
                        else if (arg.Value is ComputedConstant constant)
                        {
                            ComputedConstants.Add(constant);

                            Allocated.Add(constant.Buffer);
                            // The argument and the call's parser context are rewritten together,
                            // so both point at the same buffer.
                            arg.Value = constant.Buffer;
                            call.ParserContext.SetValue(arg.Name, arg.Value);
                        }
                    }

                    switch (call.Function)
                    {
                        case DynamicFunction dynamicFunction:
                            Traverse(dynamicFunction);
                            break;
                        case ExternalFunction _:
                            break;
                        // External functions have no body to walk; an inline function aborts the
                        // whole traversal.
                        case InlineFunction _:
                            throw new NotSupportedException();
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case LoopStatement loop:
                    foreach (var it in loop.Iterators)
                    {
                        Allocated.Add(it.Source);
                    }

                    foreach (var body in loop.Body)
                        Traverse(body);
                    break;
                // Only calls and loops are accepted as statements.
                default:
                    throw new ArgumentOutOfRangeException(nameof(statement));
            }
        }
    }
}
