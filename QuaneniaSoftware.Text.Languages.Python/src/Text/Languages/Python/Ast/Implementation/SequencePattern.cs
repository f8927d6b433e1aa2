namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
	using QuaneniaSoftware.Internal;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using QuaneniaSoftware.Text.Parsing;
	
	/// <summary>The AST node for a sequence pattern.</summary>
	[GeneratedCode("LanguageDesigner","25.1.1.0")]
	public class SequencePattern : Pattern
	{
		/// <summary>Gets the node id.</summary>
		public override int Id	=> PythonAstNodeId.SequencePattern;
		
		private IList<Pattern> items;
		
		/// <summary>Gets the <see cref="IList{T}"/> of items.</summary>
		/// <value>An <see cref="IList{T}"/> instance.</value>
		public IList<Pattern> Items
		{
			get {
				if (items == null) {
					items = new List<Pattern>();
				}
				return items;
			}
		}
		
		/// <summary>Gets whether there are items.</summary>
		/// <value><b>true</b> if there are items; otherwise, <b>false</b>.</value>
		public bool HasItems
		{
			get => items != null && items.Count > 0;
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
			if (items != null) {
				var itemEnumerator = items.GetEnumerator();
				try {
					while (itemEnumerator.MoveNext()) {
						var currentItem = itemEnumerator.Current;
						if (currentItem != null)
							yield return currentItem;
					}
				}
				finally {
					itemEnumerator.Dispose();
				}
			}
		}
	}
}
