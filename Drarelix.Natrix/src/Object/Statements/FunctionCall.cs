/*
 * Models one call of a function, holding the arguments bound to it by parameter name and the
 * expression parser used to evaluate implementation constraints. Arguments are appended by
 * BindArgument or BindArguments and then checked by ValidateArguments against the function's
 * parameters. For external functions, GetConstraintsSummary walks each implementation, prints a
 * signature built from the bound argument values and reports each constraint result that passes
 * the filter.
 */
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Natrix.Object.Statements
{
    public class FunctionCall : IStatement
    {
        private readonly List<CallArgument> _arguments;

        public IReadOnlyList<CallArgument> Arguments
        {
            get { return _arguments; }
        }
        public Function Function { get; set; }
        /// <summary>
        /// Can be used to store information about where to insert 
        /// enter/exit functions.
        /// </summary>
        public FunctionCallAttributes CallAttributes { get; set; }

        public IExpressionParser ParserContext { get; }

        public FunctionCall(Function function, IExpressionParser context)
        {
            ParserContext = context;
            Function = function;
            _arguments = new List<CallArgument>();
        }

        /// <summary>
        /// Get argument
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public CallArgument GetArgument(string parameterName)
        {
            // Returns null for an unbound name and throws if the same name was bound twice, since
            // BindArgument does not check for repeats.
            return _arguments.SingleOrDefault(x => x.Name == parameterName);
        }

        /// <summary>
        /// Validate function call.
        /// </summary>
        public void ValidateArguments()
        {
            // Validate the named parameters
            var nps = Function.Parameters.ToDictionary(x => x.Name, x => x);
            foreach (var arg in this.Arguments)
            {
                if (!nps.TryGetValue(arg.Name, out var _))
                    throw new DrarelixException($"Unknown argument '{arg.Name}' in call {this.CallSignature}.");
                // Removing each matched name makes a repeated argument fail as unknown; e.g. with
                // parameters (a, b), arguments (a, a) throw on the second a, and arguments (a)
                // leave b behind as missing.
                nps.Remove(arg.Name);
            }
            if (nps.Any())
                throw new DrarelixException($"Missing argument(s): {string.Join(", ", nps.Keys)} in call {CallSignature}.");
        }

        public void BindArguments(IReadOnlyDictionary<string, object> values)
        {
            foreach (var param in this.Function.Parameters)
            {
                // A parameter with no entry in values leaves value null, which is still converted
                // and bound, so every parameter gets an argument, in parameter order.
                values.TryGetValue(param.Name, out var value);
                this.BindArgument(param.Name, ConstantTool.ToExpression(value));
            }
        }

        public void BindArgument(string parameterName, IExpression item)
        {
            _arguments.Add(new CallArgument(parameterName, item));
        }

        /// <summary>
        /// Get quick info about call function name and arguments.
        /// </summary>
        public string CallSignature
        {
            get
            {
                return $"{Function.Name}({string.Join(", ", Arguments.Select(x => x.Name))})";
            }
        }

        /// <summary>
        /// Get a summary of all implementations of the called function
        /// along with the result of their validation.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetConstraintsSummary(Predicate<FunctionImplementation> predicate, Predicate<ConstraintResult> cfilter)
        {
            // As an iterator, none of this runs until the result is enumerated, so an unsupported
            // function kind only throws then; dynamic functions yield no lines.
            switch (Function)
            {
                case DynamicFunction df:
                    break;
                case ExternalFunction exf:
                    foreach (var imp in exf.Implementations.Where(x => predicate(x)))
                    {
                        yield return GetShortSignature(imp);
                        foreach (var constraint in imp.Constraints)
                        {
                            var result = constraint.Validate(ParserContext);
                            if (cfilter(result))
                            {
                                // The result text is upper-cased in brackets and left-aligned to
                                // width ten, so a result printing as ok becomes [OK] plus six
                                // spaces, and every constraint text starts after 15 characters.
                                var tname = $"[{result.ToString().ToUpper()}]";
                                yield return $"    {tname,-10} {constraint.ToString(ParserContext)}";
                            }
                        }
                    }
                    break;
                case InlineFunction il:
                    yield return "inline(" + il.ClassName + ")";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Function");
            }
        }

        /// <summary>
        /// Get compact (but not short) signature of given implementation,
        /// i.e. for simple constant parameters, the value will be given. 
        /// </summary>
        /// <param name="implementation"></param>
        /// <returns></returns>
        public string GetShortSignature(FunctionImplementation implementation)
        {
            var names = new List<string>();
            foreach (var param in implementation.Parameters)
            {
                // Requires an argument for every implementation parameter: looking up an unbound
                // name gives null, and reading Value from it throws.
                var name = this.GetArgument(param.Parameter.Name).Value;

                // E.g. an implementation named f whose parameters are bound to a constant with
                // StringValue 3 and a buffer named x yields f(3, x); other expression kinds print
                // as ???.
                switch (name)
                {
                    case ICompileConstant c:
                        names.Add(c.StringValue);
                        break;
                    case IArrayBuffer a:
                        names.Add(a.Name);
                        break;
                    case IteratorParameter i:
                        names.Add(i.Name);
                        break;
                    default:
                        names.Add("???");
                        break;
                }

            }
            return $"{implementation.FunctionName}({string.Join(", ", names)})";
        }

        public override string ToString()
        {
            return CallSignature;
        }
    }
}
