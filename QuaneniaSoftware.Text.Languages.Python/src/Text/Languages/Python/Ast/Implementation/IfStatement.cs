namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>
	/// Represents an if statement.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class IfStatement : Statement
	{
		private System.Collections.Generic.IList<IfStatementCondition> conditions;
		private Statement elseStatement;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		/// <value>An <see cref="Int32"/> indicating the ID.</value>
		public override int Id
		{
			get { return PythonAstNodeId.IfStatement; }
		}

		/// <summary>
		/// Gets the list of conditions.
		/// </summary>
		/// <value>An <see cref="System.Collections.Generic.IList{T}"/> of <see cref="IfStatementCondition"/> values.</value>
		public System.Collections.Generic.IList<IfStatementCondition> Conditions
		{
			get
			{
				if (this.conditions == null)
					this.conditions = new System.Collections.Generic.List<IfStatementCondition>();
				return this.conditions;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the <see cref="Conditions"/> property has been set.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the <see cref="Conditions"/> property has been set; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasConditions
		{
			get
			{
				if (this.conditions == null)
					return false;
				return this.conditions.Count > 0;
			}
		}

		/// <summary>
		/// Gets or sets the node for the else statement.
		/// </summary>
		/// <value>A <see cref="Statement"/> value.</value>
		public Statement ElseStatement
		{
			get => this.elseStatement;
			set => this.elseStatement = value;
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
			if (this.HasConditions)
				foreach (QuaneniaSoftware.Text.Parsing.IAstNode child in this.conditions)
					if (child != null)
						yield return child;
			if (this.elseStatement != null)
				yield return this.elseStatement;
		}
	}
}
