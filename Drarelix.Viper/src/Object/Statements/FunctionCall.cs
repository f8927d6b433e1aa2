/*
 * Represents one call statement: a target function plus arguments bound by parameter name, kept in
 * binding order. Arguments are bound one at a time or from a name-value map and can then be
 * checked against the function's parameters. The bound values are also used to render
 * implementation signatures and a per-implementation report of constraint results.
 */
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Viper.Object.Functions.ImplementationConstraints;

namespace Drarelix.Viper.Object.Statements
{
	public class FunctionCall : IStatement
	{
		private readonly List<CallArgument> _arguments;

		public IReadOnlyList<CallArgument> Arguments => _arguments;

        public Function Function { get; }

		public CallReturnBehaviour ReturnBehaviour { get; set; }

		public IExpressionParser ParserContext {get;}

        public FunctionCall(Function function, IExpressionParser context)
		{
			ParserContext = context;
			Function = function ?? throw new ArgumentNullException();
			_arguments = new List<CallArgument>();
		}

		/// <summary>
		/// Binds one argument per function parameter in parameter order; extra keys in values are
		/// ignored, and a missing key passes null to ConstantTool.ToExpression.
		/// </summary>
		public void BindArguments(IReadOnlyDictionary<string, object> values) {
			foreach (var param in Function.Parameters)
			{
				values.TryGetValue(param.Name, out var value);
				BindArgument(param.Name, ConstantTool.ToExpression(value));
			}
		}

		/// <summary>
		/// Lists the bound argument names, not their values.
		/// </summary>
		public string CallSignature => $"{Function.Name}(" + string.Join(", ", Arguments.Select(x => x.Name)) + ")";

		/// <summary>
		/// Lazily yields report lines: none for a statement-list function, one inline line for a
		/// .NET function, and for a native function each implementation accepted by predicate
		/// followed by one indented line per constraint whose result passes cfilter. An unknown
		/// function kind throws only once enumeration starts.
		/// </summary>
		public IEnumerable<string> GetConstraintsSummary(Predicate<FunctionImplementation> predicate, Predicate<ConstraintResult> cfilter)
		{
			switch (Function)
			{
				case StatementListFunction t: break;
				case NativeFunction t:
					foreach (var impl in t.Implementations.Where(x => predicate(x)))
					{
						yield return GetShortSignature(impl);
						foreach (var constraint in impl.Constraints)
						{
							ConstraintResult r = constraint.Validate(ParserContext);
							if (cfilter(r))
							{
								string status = r switch
								{
									ConstraintResult.Failed => "[Rejected]",
									ConstraintResult.Warning => "[Warning]",
									ConstraintResult.Accepted => "[Pass]",
									_ => throw new ArgumentOutOfRangeException()
								};
								// The status is padded on the right to 12 characters so the
								// constraint texts line up.
								yield return $"    {status,-12} {constraint.ToString(ParserContext)}";
							}
						}
					}
					break;
				case DotNetFunction t:
					yield return "inline(" + t.ClassName + ")";
					break;
				default: throw new ArgumentOutOfRangeException(nameof(Function));
			}
		}

		/// <summary>
		/// Renders constants by string value, tensors and iterator parameters by name, anything
		/// else as ???, in the implementation's parameter order; every one of those parameters must
		/// be bound here, since an unbound name yields null.
		/// </summary>
		public string GetShortSignature(FunctionImplementation implementation)
		{
			List<string> ret = new List<string>();
			foreach(var param in implementation.Parameters)
			{
				IExpression value = GetArgument(param.Parameter.Name).Value;
				switch(value)
				{
					case ICompileConstant c:
						ret.Add(c.StringValue);
						break;
					case ITensor t:
						ret.Add(t.Name);
						break;
					case IteratorParameter t:
						ret.Add(t.Name);
						break;
					default:
						ret.Add("???");
						break;
				}
			}
			return(implementation.FunctionName + "(" + String.Join(", ", ret) + ")");
		}

		public override string ToString() => CallSignature;

		/// <summary>
		/// Returns null for an unbound name; SingleOrDefault throws InvalidOperationException if
		/// the name was bound more than once.
		/// </summary>
		public CallArgument GetArgument(string parameterName)
			=> _arguments.SingleOrDefault(x => x.Name == parameterName);

		/// <summary>
		/// Each argument claims its parameter by removing it, so a second argument with the same
		/// name is reported as unknown, and any parameter left unclaimed is reported as missing;
		/// e.g. parameters a, b with arguments a, a fail on the second a.
		/// </summary>
		public void ValidateArguments()
		{
			var parameters = Function.Parameters.ToDictionary(x => x.Name, x => x);
			foreach (var argument in Arguments)
			{
				if (!parameters.TryGetValue(argument.Name, out var  parameter))
				{
					throw new DrarelixException($"Unknown argument '{argument.Name}' in call {CallSignature}.");
				}

				parameters.Remove(argument.Name);
			}

			if (parameters.Any())
			{
				throw new DrarelixException($"Missing argument(s): {string.Join(", ", parameters.Keys)} in call {CallSignature}.");
			}
		}

		public void BindArgument(string parameterName, IExpression item)
		{
			_arguments.Add(new CallArgument(parameterName, item));
		}
	}
}
