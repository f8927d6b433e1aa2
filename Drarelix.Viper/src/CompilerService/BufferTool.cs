/*
 * Walks compiled functions and everything they call to collect the buffers that need memory:
 * tensor sources passed as arguments or bound to parameters, loop iterator sources, and the
 * buffers behind computed constants. Computed-constant arguments are rewritten in place to their
 * buffer, both on the argument and in the call's parser context, and the constants are kept so
 * they can be computed later.
 */
using System;
using System.Collections.Generic;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CompilerService;

public class BufferTool
{
    /// <summary>
    /// Functions already walked, so a function that is called repeatedly or recursively is
    /// traversed only once.
    /// </summary>
    private readonly HashSet<StatementListFunction> _done = new();
    
    public readonly HashSet<ITensor> Allocated = new();

    public readonly HashSet<ComputedConstant> ComputedConstants = new();
    
    public void Traverse(StatementListFunction function)
    {
        if (!_done.Add(function))
            return;

        foreach (var statement in function.Body)
            Traverse(statement);

        foreach (var item in function.Parameters)
        {
            if (item.Assignment is not ITensor tensor)
                continue;

            Allocated.Add(tensor.SourceBuffer);
        }
    }

    private void Traverse(IStatement statement)
    {
        if (statement is FunctionCall call)
        {
            foreach (var arg in call.Arguments)
            {
                if(arg.Value is ITensor tensor)
                {
                    Allocated.Add(tensor.SourceBuffer);
                    continue;
                }
                
                if (arg.Value is ComputedConstant constant)
                {
                    ComputedConstants.Add(constant);
                    Allocated.Add(constant.Buffer);
                    // From here on the call refers to the buffer directly, while the constant
                    // itself stays in ComputedConstants for computing.
                    arg.Value = constant.Buffer;
                    call.ParserContext.SetValue(arg.Name, arg.Value);
                }
            }

            // Only statement-list functions are walked into. A native callee ends the branch, and
            // a DotNet callee or any other kind throws.
            switch (call.Function)
            {
                case StatementListFunction func:
                    Traverse(func);
                    return;
                case NativeFunction:
                    break;
                case DotNetFunction:
                    throw new NotSupportedException();
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return;
        }

        if (statement is LoopStatement loop)
        {
            foreach (var it in loop.Iterators)
                Allocated.Add(it.Source);

            foreach (var item in loop.Body)
                Traverse(item);

            return;
        }

        if (statement is WhileStatement child)
        {
            foreach (var cond in child.Conditionals)
                Traverse(cond);

            foreach (var item in child.Body)
                Traverse(item);

            return;
        }

        // Any statement kind other than a call, loop or while loop is rejected rather than
        // skipped.
        throw new ArgumentOutOfRangeException(nameof(statement));
    }
}
