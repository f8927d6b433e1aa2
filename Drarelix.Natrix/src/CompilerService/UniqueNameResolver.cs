/*
 * Renames every array buffer and iterator reached from the given functions by passing each name
 * through KeyHelper.AddUnique with one shared name set seeded from the reserved names. The _done
 * set ensures each object is renamed once, even though the base traverser reaches it at every
 * call.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.CompilerService
{
	public class UniqueNameResolver : StatementTraverser
	{
		private readonly HashSet<string> _reservedNames;
		private readonly HashSet<object> _done;

		public UniqueNameResolver(params string[] reserved)
		{
			// Reserved names are stored lowercased.
			_reservedNames = new HashSet<string>(reserved.Select(x => x.ToLower()));
			_done = new HashSet<object>();
		}

		public void UniqueNames(IEnumerable<DynamicFunction> functions)
		{
			foreach (DynamicFunction function in functions)
			{
				TraverseFunction(function);
			}
		}

		protected override void TraverseExpression(IArrayBuffer expression)
		{
			if (!_done.Add(expression))
			{
				return;
			}

			expression.Name = KeyHelper.AddUnique(_reservedNames, expression.Name);

			base.TraverseExpression(expression);
		}

		protected override void TraverseExpression(IteratorParameter expression)
		{
			if (!_done.Add(expression))
			{
				return;
			}

			// The source buffer is renamed before the iterator itself, so it claims its name
			// first.
			base.TraverseExpression(expression);

			expression.Name = KeyHelper.AddUnique(_reservedNames, expression.Name);
		}
	}
}
