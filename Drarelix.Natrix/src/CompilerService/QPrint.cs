/*
 * Prints functions to the console as indented pseudo-code, starting from a set of DynamicFunction
 * objects. PrintConsole runs a worklist: it takes a function, marks it done and prints its
 * statements. Every DynamicFunction called on the way is queued unless done, so each reachable
 * function is printed at most once per run, in no set order. Calls are printed as plain
 * signatures, or with their C implementation constraints, filtered to the linked implementation
 * when one is known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService;




public sealed class QPrint
{
    /// <summary>
    /// The starting functions, kept so every PrintConsole run begins from the same set.
    /// </summary>
    private HashSet<DynamicFunction> _start;
    private HashSet<DynamicFunction> _todo;
    private HashSet<DynamicFunction> _done;
    private ILinkedExternalCalls _linked;

    public QPrint(IObjectFileFactory factory) : this(new[] { factory.InitScope, factory.InputScope, factory.InitScope })
    {
    }

    public QPrint(params DynamicFunction[] items)
    {
        _start = new HashSet<DynamicFunction>(items);
        _todo = new HashSet<DynamicFunction>(items);
        _done = new HashSet<DynamicFunction>();
    }

    /// <summary>
    /// Resets the queue and the done set first, so PrintConsole can be called again with the same
    /// result.
    /// </summary>
    public void PrintConsole(bool writeConstraints, ILinkedExternalCalls linked = null)
    {
        _linked = linked;
        _todo = _start.ToHashSet();
        _done.Clear();
        while (_todo.Count > 0) {
            var next = _todo.First();
            _todo.Remove(next);
            _done.Add(next);
            TraverseFunction(next, writeConstraints);
        }
    }

    private void TraverseFunction(DynamicFunction function, bool writeConstraints)
    {
        // A function with no statements prints nothing, not even its signature.
        if (function.Body.Count == 0) {
            return;
        }
        Console.WriteLine(function.Name + "(" + string.Join(",", function.Parameters.Select(x => x.Name)) + ") {");
        foreach (var statement in function.Body) {
            TraverseStatement(statement, 2, writeConstraints);
        }
        Console.WriteLine("}");
        Console.WriteLine();
    }

    /// <summary>
    /// Buffers print by name, constants by their string value, and iterators as their source with
    /// step and direction; any other expression throws.
    /// </summary>
    private string GetExpression(IExpression expression)
    {
        switch (expression) {
            case IArrayBuffer arr:
                return arr.Name;
            case ICompileConstant con:
                return con.StringValue;
            case IteratorParameter it:
                return $"{it.Source.Name}[{(it.Reversed ? "rev" : "")}step {it.Step}]";
        }
        throw new ArgumentOutOfRangeException(nameof(expression));
    }

    private void TraverseStatement(IStatement statement, int indent, bool writeConstraints)
    {
        var pad = new string(' ', indent);
        switch (statement) {
            case FunctionCall call:
                if (writeConstraints) {
                    FunctionImplementation selectedImplementation;
                    // Without linked implementations the call line carries argument names, since
                    // no short signature is available.
                    if (_linked == null) {
                        Console.WriteLine($"{pad}{call.Function.Name}({string.Join(", ", call.Arguments.Select(x => x.Name + ":" + GetExpression(x.Value)))})");
                    }
                    foreach (var c in (_linked != null && _linked.TryGetValue(call, out selectedImplementation)
                    ? call.GetConstraintsSummary(x => x.Language == Natrix.Object.Functions.Language.C && x == selectedImplementation, x => true)
                    : call.GetConstraintsSummary(x => x.Language == Natrix.Object.Functions.Language.C, x => true))) {
                        Console.WriteLine($"{pad}  {c}");
                    }
                    Console.WriteLine();
                } else {
                    var argumentsString = call.Arguments.Select(x => GetExpression(x.Value));
                    FunctionImplementation selectedImplementation;
                    if (_linked != null && _linked.TryGetValue(call, out selectedImplementation)) {
                        Console.WriteLine($"{pad}{call.GetShortSignature(selectedImplementation)}");
                    } else {
                        Console.WriteLine($"{pad}{call.Function.Name}({string.Join(", ", argumentsString)})");
                    }
                }
                // Checked after printing, so calls nested in loops also queue their functions.
                if (call.Function is DynamicFunction func && !_done.Contains(func)) {
                    _todo.Add(func);
                }
                break;
            case LoopStatement loop:
                Console.WriteLine($"{pad}loop({loop.Count}) {{");
                foreach (var stat in loop.Body) {
                    // Loop bodies never show constraints, whatever the caller asked for.
                    TraverseStatement(stat, indent + 2, false);
                }
                Console.WriteLine($"{pad}}}");
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(statement));
        }
    }
}
