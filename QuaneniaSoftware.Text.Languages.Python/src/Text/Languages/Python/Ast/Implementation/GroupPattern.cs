namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	/// <summary>
	/// Represents a group pattern.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class GroupPattern : Pattern
	{
		private Pattern childPattern;

		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		/// <value>An <see cref="Int32"/> indicating the ID.</value>
		public override int Id
		{
			get { return PythonAstNodeId.GroupPattern; }
		}

		/// <summary>
		/// Gets or sets the node for the child pattern.
		/// </summary>
		/// <value>A <see cref="Pattern"/> value.</value>
		public Pattern ChildPattern
		{
			get => this.childPattern;
			set
			{
				if (this.childPattern == value)
					return;
				this.childPattern = value;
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
			if (this.childPattern != null)
				yield return this.childPattern;
		}
	}
}
