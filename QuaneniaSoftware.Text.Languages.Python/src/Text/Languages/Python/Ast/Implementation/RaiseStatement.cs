namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Internal;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	
	/// <summary>The AST node for a raise statement.</summary>
	[GeneratedCode("LanguageDesigner","25.1.1.0")]
	public class RaiseStatement : Statement
	{
		/// <summary>Gets the node id.</summary>
		public override int Id	=> PythonAstNodeId.RaiseStatement;
		
		private Expression exceptionTypeExpression;
		private Expression tracebackExpression;
		private Expression valueExpression;
		
		/// <summary>Gets or sets the <see cref="Expression"/> representing the exception type of the raise statement.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression ExceptionTypeExpression
		{
			get => exceptionTypeExpression;
			set => exceptionTypeExpression = value;
		}
		
		/// <summary>Gets or sets the <see cref="Expression"/> representing the traceback expression of the raise statement.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression TracebackExpression
		{
			get => tracebackExpression;
			set => tracebackExpression = value;
		}
		
		/// <summary>Gets or sets the <see cref="Expression"/> representing the value of the raise statement.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression ValueExpression
		{
			get => valueExpression;
			set => valueExpression = value;
		}
		
		/// <summary>Returns an enumerator that iterates through all children.</summary>
		protected override IEnumerator<IAstNode> GetChildrenEnumerator()
		{
			var baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
				while (baseEnumerator.MoveNext()) {
					yield return baseEnumerator.Current;
				}
			}
			if (valueExpression != null) {
				yield return valueExpression;
			}
			if (exceptionTypeExpression != null) {
				yield return exceptionTypeExpression;
			}
			if (tracebackExpression != null) {
				yield return tracebackExpression;
			}
		}
	}
}
