/*
 * Base visitor over function bodies: general overloads dispatch on the runtime type of a function,
 * statement or expression to typed virtual overloads that subclasses override. A function call
 * visits its arguments first and then the called function, and a loop visits its iterators before
 * its body. No visited set is kept, so a dynamic function's body is walked again at every call
 * that reaches it.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;

namespace Drarelix.Natrix.CompilerService
{
	public abstract class StatementTraverser
	{
		protected virtual void TraverseFunction(DynamicFunction function)
		{
			foreach (IStatement statement in function.Body)
			{
				TraverseStatement(statement);
			}
		}

		/// <summary>
		/// External functions are not walked by default.
		/// </summary>
		protected virtual void TraverseFunction(ExternalFunction function) { }

		protected virtual void TraverseFunction(Function function)
		{
			switch (function)
			{
				case DynamicFunction dynamicFunction:
					TraverseFunction(dynamicFunction);
					break;
				case ExternalFunction externalFunction:
					TraverseFunction(externalFunction);
					break;
				default:
					throw new InvalidOperationException("Unknown function type " + function.GetType().Name);
			}
		}

		protected virtual void TraverseStatement(IStatement statement)
		{
			switch (statement)
			{
				case FunctionCall functionCall:
					// The argument's static type is FunctionCall, so this binds to the typed
					// overload rather than back to this dispatcher.
					TraverseStatement(functionCall);
					break;
				case LoopStatement loopStatement:
					TraverseStatement(loopStatement);
					break;
				default:
					throw new InvalidOperationException("Unknown statement type " + statement.GetType().Name);
			}
		}

		protected virtual void TraverseStatement(LoopStatement loop)
		{
			foreach (IteratorParameter iterator in loop.Iterators)
			{
				TraverseExpression(iterator);
			}

			foreach (IStatement statement in loop.Body)
			{
				TraverseStatement(statement);
			}
		}

		protected virtual void TraverseStatement(FunctionCall call)
		{
			foreach (CallArgument arg in call.Arguments)
			{
				TraverseExpression(arg.Value);
			}

			TraverseFunction(call.Function);
		}

		protected virtual void TraverseExpression(IArrayBuffer expression) { }

		/// <summary>
		/// An iterator is visited by visiting its source buffer.
		/// </summary>
		protected virtual void TraverseExpression(IteratorParameter expression)
		{
			TraverseExpression(expression.Source);
		}

		protected virtual void TraverseExpression(IExpression expression)
		{
			// Expressions of other kinds are ignored without error.
			switch (expression)
			{
				case IArrayBuffer arrayBuffer:
					TraverseExpression(arrayBuffer);
					break;
				case IteratorParameter iteratorParameter:
					TraverseExpression(iteratorParameter);
					break;
			}
		}
	}
}
