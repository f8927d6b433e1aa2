namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Internal;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	
	/// <summary>The AST node for a print statement.</summary>
	[GeneratedCode("LanguageDesigner","25.1.1.0")]
	public class PrintStatement : Statement
	{
		/// <summary>Gets the node id.</summary>
		public override int Id	=> PythonAstNodeId.PrintStatement;
		
		private Expression outputExpression;
		private Expression targetExpression;
		
		/// <summary>Gets or sets the <see cref="Expression"/> representing the output of the print statement.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression OutputExpression
		{
			get => outputExpression;
			set => outputExpression = value;
		}
		
		/// <summary>Gets or sets the <see cref="Expression"/> representing the target of the print statement.</summary>
		/// <value>An <see cref="Expression"/> instance, or <b>null</b> if none is set.</value>
		public Expression TargetExpression
		{
			get => targetExpression;
			set => targetExpression = value;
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
			if (targetExpression != null) {
				yield return targetExpression;
			}
			if (outputExpression != null) {
				yield return outputExpression;
			}
		}
	}
}
