/*
 * Links a set of statement-list functions for one language: it walks each function's body
 * depth-first, following calls into other statement-list functions and picking exactly one native
 * implementation per native call. Functions whose names clash with a different function already
 * seen are renamed, and a CanFail flag on a called function is copied onto the caller being
 * walked. Calls to natives with no usable implementation are either dropped from the body, when
 * the native is marked optional, or recorded as errors. Results are read from Functions, where
 * callees come before callers, and from ExternalCalls, which holds the chosen implementations and
 * the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.CompilerService;

public class ImpSelector
{
    /// <summary>
    /// The chain of functions currently being walked; Peek is the function whose body holds the
    /// call now being handled.
    /// </summary>
    private readonly Stack<StatementListFunction> _fnStack;
    private LinkedExternalCalls _calls;
    /// <summary>
    /// Every function seen so far, keyed by its possibly renamed name; used to detect repeats and
    /// name clashes.
    /// </summary>
    private Dictionary<string, StatementListFunction> _processed;
    private List<StatementListFunction> _processedList;
    private Language _language;

    public ICollection<StatementListFunction> Functions => _processedList;
    public ILinkedExternalCalls ExternalCalls => _calls;

    public ImpSelector(Language language)
    {
        _language = language;
        _processed = new Dictionary<string, StatementListFunction>();
        _processedList = new List<StatementListFunction>();
        _fnStack = new Stack<StatementListFunction>();
        _calls = new LinkedExternalCalls();
    }

    /// <summary>
    /// Each function is walked in turn; a walk must leave the call chain empty, otherwise an
    /// ArgumentException is thrown.
    /// </summary>
    public void Link(IEnumerable<StatementListFunction> functions)
    {
        foreach (var function in functions)
        {
            TraverseFunction(function);
            if (_fnStack.Count != 0)
            {
                throw new ArgumentException();
            }
        }
    }

    private void TraverseFunction(StatementListFunction function)
    {
        // The same instance seen again is skipped, and this also ends recursion, since a function
        // is registered before its body is walked. A different function with a taken name gets the
        // first free suffix: if "f" and "f_m0" are taken, it becomes "f_m1".
        if (_processed.TryGetValue(function.Name, out var other))
        {
            if (other == function)
            {
                // It has already been processed.
                return;
            }

            var i = 0;
            do
            {
                var name = $"{function.Name}_m{i++}";
                if (!_processed.ContainsKey(name))
                {
                    function.Name = name;
                    break;
                }
            } while (true);
        }
        _processed.Add(function.Name, function);
        _fnStack.Push(function);
        TraverseStatements(function.Body);
        _fnStack.Pop();
        // Added once its body is walked, so every function comes after the functions it calls,
        // also those that another caller reached first.
        _processedList.Add(function);
    }

    private void TraverseStatements(IList<IStatement> statements)
    {
        // Checks the flag as it stands on the callee when the call is reached, before that
        // callee's own body is walked.
        foreach (var statement in statements.ToList()) // Copy list to allow remove.
        {
            switch (statement)
            {
                case FunctionCall call:
                {
                    call.ValidateArguments();

                    if ((call.Function.Attributes & FunctionAttributes.CanFail) != 0)
                    {
                        _fnStack.Peek().Attributes |= FunctionAttributes.CanFail;
                    }
                    switch (call.Function)
                    {
                        case StatementListFunction sl:
                            TraverseFunction(sl);
                            break;
                        case NativeFunction native:
                        {
                            // An implementation qualifies when it targets this selector's language
                            // and every one of its constraints validates to nonzero for the call's
                            // context; an implementation with no constraints passes.
                            var candidates = native.Implementations
                                .Where(x => x.Language == _language &&
                                            x.Constraints.All(y => y.Validate(call.ParserContext) != 0))
                                .ToList();

                            if (candidates.Count == 1)
                            {
                                // Calls are keyed by the call object, so a call already linked is
                                // skipped and continue moves on to the next statement.
                                if (_calls.ContainsKey(call))
                                {
                                    continue;
                                }
                                _calls.Add(call, candidates[0]);
                            }
                            else
                            {
                                // The summary shown in both errors covers the constraints of all
                                // implementations for this language, whether or not they passed.
                                var message = string.Join("\n",
                                        call.GetConstraintsSummary(x => x.Language == _language, x => true))
                                    .Trim();

                                if (candidates.Count > 1)
                                {
                                    // With several matches and no optional flag, this ambiguity
                                    // error stays, because the TryAdd below does not replace an
                                    // entry that already exists.
                                    _calls.Errors.Add(call,
                                        new DrarelixException($"More than one implementation matches {native.Name}\n" +
                                                              "Only one implementation may pass all constraints.\n\n" +
                                                              $"{message}"));
                                }

                                if (call.Function.Attributes.HasFlag(FunctionAttributes.ImplementationOptional))
                                {
                                    // Removing from the original list is possible because the loop
                                    // walks a copy. An optional native is dropped whether it had
                                    // no match or several.
                                    statements.Remove(call);
                                }
                                else
                                {
                                    _calls.Errors.TryAdd(call,
                                        new DrarelixMissingUnitException($"No matching implementation found for unit {native.Name}\n" +
                                                                         "At least one implementation must pass all constraints.\n\n" +
                                                                         $"{message}", call));
                                }
                            }

                            break;
                        }
                        default:
                            throw new InvalidOperationException("Unknown function type " +
                                                                call.Function.GetType().Name);
                    }

                    break;
                }
                case WhileStatement whileStatement:
                    // The conditionals are copied into a new list, and any removal made inside it
                    // is then applied to the loop's own conditionals.
                    var conditionals = whileStatement.Conditionals.Cast<IStatement>().ToList();
                    TraverseStatements(conditionals);
                    // Any conditional no longer in the walked copy was removed as optional, so it
                    // is also removed from the loop itself.
                    foreach (var conditional in whileStatement.Conditionals.ToList())
                    {
                        if (!conditionals.Contains(conditional))
                        {
                            whileStatement.Conditionals.Remove(conditional);
                        }
                    }
                    TraverseStatements(whileStatement.Body);
                    break;

                case LoopStatement loop:
                    TraverseStatements(loop.Body);
                    break;

                default:
                    throw new InvalidOperationException("Unknown statement type " + statement.GetType().Name);
            }
        }
    }
}
