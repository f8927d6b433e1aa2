using System.Collections.Generic;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// AST node for a list expression.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class ListExpression : Expression {
		
		// Fields
		private System.Collections.Generic.IList<Expression> items;
		
		/// <summary>
		/// Returns the unique identifier for the node type.
		/// </summary>
		public override int Id {
			get {
				return PythonAstNodeId.ListExpression;
			}
		}
		
		#region Parser Slot Mappings
		
		/// <summary>
		/// Gets the list of items.
		/// </summary>
		public System.Collections.Generic.IList<Expression> Items {
			get {
				if ((this.items == null)) {
					this.items = new System.Collections.Generic.List<Expression>();
				}
				return this.items;
			}
		}
		
		/// <summary>
		/// Determines whether the list of items contains children.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the list of items contains children; otherwise, <c>false</c>.
		/// </returns>
		public bool HasItems {
			get {
				if (((this.items != null) 
							&& (this.items.Count > 0))) {
					return true;
				}
				else {
					return false;
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Returns an enumerator used to enumerate child nodes.
		/// </summary>
		/// <returns>An enumerator.</returns>
		protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator() {
			System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if ((baseEnumerator != null)) {
				for (
				; baseEnumerator.MoveNext(); 
				) {
					yield return baseEnumerator.Current;
				}
			}
			if ((this.items != null)) {
				System.Collections.Generic.IEnumerator<Expression> mdotNET = this.items.GetEnumerator();
				try {
					for (
					; mdotNET.MoveNext(); 
					) {
						QuaneniaSoftware.Text.Parsing.IAstNode current = mdotNET.Current;
						if ((current != null)) {
							yield return current;
						}
					}
				}
				finally {
					if ((mdotNET != null)) {
						mdotNET.Dispose();
					}
				}
			}
			yield break;
		}
	}
}
