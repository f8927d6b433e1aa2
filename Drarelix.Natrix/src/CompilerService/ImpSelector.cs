/*
 * Links each external function call to the one implementation for the target language whose
 * non-quantization constraints do not fail, and records every function it visits once. Zero or
 * several matches throw, along with a summary of the constraints. A stack of the functions being
 * walked lets a callee's CanFail flag mark the function that calls it. A different function object
 * that reuses a known name is renamed before it is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
	public class ImpSelector : StatementTraverser
	{
		public ICollection<DynamicFunction> Functions => _processedList;
		public ILinkedExternalCalls ExternalCalls => _calls;

		private readonly Stack<DynamicFunction> _fnStack;
		private LinkedExternalCalls _calls;
		private Dictionary<string, DynamicFunction> _processed;
		private List<DynamicFunction> _processedList;
		private Language _language;

		public ImpSelector(Language language)
		{
			_language = language;
			_processed = new Dictionary<string, DynamicFunction>();
			_processedList = new List<DynamicFunction>();
			_fnStack = new Stack<DynamicFunction>();
			_calls = new LinkedExternalCalls();
		}

		/// <summary>
		/// Copies the link table and the processed records, so the copy can link more functions
		/// without changing this one; it starts with an empty function stack.
		/// </summary>
		public ImpSelector Clone()
		{
			return new ImpSelector(_language)
			{
				_calls = _calls.Clone(), _processed = _processed.ToDictionary(x => x.Key, x => x.Value),
				_processedList = _processedList.ToList()
			};
		}

		public void Link(IEnumerable<DynamicFunction> functions)
		{
			foreach (var function in functions)
			{
				TraverseFunction(function);

				// Each top-level walk must pop every function it pushed.
				if (_fnStack.Count != 0)
					throw new ArgumentException();
			}
		}

		protected override void TraverseStatement(FunctionCall call)
		{
			if (call.Function is ExternalFunction unit)
			{
				// A Warning result still counts as a match; only Failed rules out an
				// implementation.
				var values = unit.Implementations.Where(x =>
					x.Language == _language &&
					x.Constraints.Where(y => !y.IsQuantizationConstraint)
						.All(y => y.Validate(call.ParserContext) != ConstraintResult.Failed)).ToList();

				if (values.Count == 1)
				{
					// If the same call is reached again, the first link is kept.
					if (!_calls.ContainsKey(call))
					{
						_calls.Add(call, values[0]);
					}
				}
				else if (values.Count > 1)
				{
					var constraintsSummary = string.Join("\n",
						call.GetConstraintsSummary(x => x.Language == _language, x => true)).Trim();
					throw new DrarelixException($"More than one implementation matches {unit.Name}\n{constraintsSummary}");
				}
				else
				{
					var constraintsSummary = string.Join("\n",
						call.GetConstraintsSummary(x => x.Language == _language, x => true)).Trim();
					throw new DrarelixMissingUnitException(
						$"No matching implementation found for unit {unit.Name}\n{constraintsSummary}", call);
				}
			}

			call.ValidateArguments();

			if ((call.Function.Attributes & FunctionAttributes.CanFail) != 0)
			{
				// The top of the stack is the function whose body holds this call, and it takes
				// the CanFail flag if the callee has it at this point.
				_fnStack.Peek().Attributes |= FunctionAttributes.CanFail;
			}

			base.TraverseStatement(call);
		}

		protected override void TraverseFunction(DynamicFunction function)
		{
			// Avoid recompiling known function
			if (_processed.TryGetValue(function.Name, out var existing))
			{
				// Same object: it is already linked, so shared callees are walked only once.
				if (existing == function)
				{
					return;
				}

				// Rename functions with same name
				for (int i = 0;; i++)
				{
					// If "Foo" belongs to another function, this tries "Foo_m0", "Foo_m1" and so
					// on, and renames the function object to the first free name.
					var newName = function.Name + "_m" + i;
					if (!_processed.ContainsKey(newName))
					{
						function.Name = newName;
						break;
					}
				}
			}

			_processed.Add(function.Name, function);
			// Inserting at the front before the body is walked puts callees ahead of their callers
			// in Functions.
			_processedList.Insert(0, function);

			_fnStack.Push(function);
			base.TraverseFunction(function);
			_fnStack.Pop();
		}
	}
}
