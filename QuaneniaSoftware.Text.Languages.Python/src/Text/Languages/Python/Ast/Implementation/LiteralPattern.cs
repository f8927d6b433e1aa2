using System.Collections.Generic;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// AST node for a literal pattern.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class LiteralPattern : Pattern {
		
		// Fields
		private Expression expression;
		
		/// <summary>
		/// Returns the unique identifier for the node type.
		/// </summary>
		public override int Id {
			get {
				return PythonAstNodeId.LiteralPattern;
			}
		}
		
		#region Parser Slot Mappings
		
		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		public Expression Expression {
			get {
				return this.expression;
			}
			set {
				this.expression = value;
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
			if ((this.expression != null)) {
				yield return this.expression;
			}
			yield break;
		}
	}
}
