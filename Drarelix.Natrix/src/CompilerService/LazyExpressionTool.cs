/*
 * Replaces each lazy argument of every call with its value, evaluated in that call's parser
 * context and turned back into an expression. It then walks the argument and the called function's
 * body, so calls nested there are resolved too.
 */
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
	public class LazyExpressionTool : StatementTraverser
	{
		public static void Resolve(DynamicFunction[] functions)
		{
			var tool = new LazyExpressionTool();
			foreach (var function in functions)
			{
				tool.TraverseFunction(function);
			}
		}

		protected override void TraverseStatement(FunctionCall call)
		{
			foreach (var argument in call.Arguments)
			{
				if (argument.Value is LazyExpression lazy)
				{
					argument.Value = call.ParserContext.Evaluate(lazy.Expression, true).ToExpression();
				}

				TraverseExpression(argument.Value);
			}

			TraverseFunction(call.Function);
		}
	}
}
