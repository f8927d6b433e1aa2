namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>
	/// Represents a global statement.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class GlobalStatement : Statement
	{
		private System.Collections.Generic.IList<SimpleName> names;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		/// <value>An <see cref="Int32"/> indicating the ID.</value>
		public override int Id
		{
			get { return PythonAstNodeId.GlobalStatement; }
		}

		/// <summary>
		/// Gets the list of names.
		/// </summary>
		/// <value>An <see cref="System.Collections.Generic.IList{T}"/> of <see cref="SimpleName"/> values.</value>
		public System.Collections.Generic.IList<SimpleName> Names
		{
			get
			{
				if (this.names == null)
					this.names = new System.Collections.Generic.List<SimpleName>();
				return this.names;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the <see cref="Names"/> property has been set.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the <see cref="Names"/> property has been set; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasNames
		{
			get
			{
				if (this.names == null)
					return false;
				return this.names.Count > 0;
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
			if (this.HasNames)
				foreach (QuaneniaSoftware.Text.Parsing.IAstNode child in this.names)
					if (child != null)
						yield return child;
		}
	}
}
