namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Internal;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	
	/// <summary>The AST node for a return statement.</summary>
	[GeneratedCode("LanguageDesigner","25.1.1.0")]
	public class ReturnStatement : Statement
	{
		/// <summary>Gets the node id.</summary>
		public override int Id	=> PythonAstNodeId.ReturnStatement;
		
		private Expression expression;
		
		/// <summary>Gets or sets the <see cref="Expression"/>.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression Expression
		{
			get => expression;
			set => expression = value;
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
			if (expression != null) {
				yield return expression;
			}
		}
	}
}
