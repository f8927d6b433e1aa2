namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>
	/// Represents a condition in an <see cref="IfStatement"/>.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class IfStatementCondition : QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase
	{
		private Expression conditionExpression;
		private Statement statement;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		/// <value>An <see cref="Int32"/> indicating the ID.</value>
		public override int Id
		{
			get { return PythonAstNodeId.IfStatementCondition; }
		}

		/// <summary>
		/// Gets or sets the node for the condition expression.
		/// </summary>
		/// <value>An <see cref="Expression"/> value.</value>
		public Expression ConditionExpression
		{
			get => this.conditionExpression;
			set => this.conditionExpression = value;
		}

		/// <summary>
		/// Gets or sets the node for the statement.
		/// </summary>
		/// <value>A <see cref="Statement"/> value.</value>
		public Statement Statement
		{
			get => this.statement;
			set
			{
				if (this.statement == value)
					return;
				this.statement = value;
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
			if (this.conditionExpression != null)
				yield return this.conditionExpression;
			if (this.statement != null)
				yield return this.statement;
		}
	}
}
