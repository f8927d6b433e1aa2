namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>
	/// Represents a generator expression.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class GeneratorExpression : Expression
	{
		private Expression childExpression;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		/// <value>An <see cref="Int32"/> indicating the ID.</value>
		public override int Id
		{
			get { return PythonAstNodeId.GeneratorExpression; }
		}

		/// <summary>
		/// Gets or sets the node for the expression.
		/// </summary>
		/// <value>An <see cref="Expression"/> value.</value>
		public Expression ChildExpression
		{
			get => this.childExpression;
			set
			{
				if (this.childExpression == value)
					return;
				this.childExpression = value;
			}
		}

		/// <inheritdoc />
		protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator()
		{
			System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null)
			{
				while (baseEnumerator.MoveNext())
					yield return baseEnumerator.Current;
			}
			if (this.childExpression != null)
				yield return this.childExpression;
		}
	}
}
