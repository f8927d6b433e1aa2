using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// AST node for a literal expression.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class LiteralExpression : Expression {
		
		// Fields
		private LiteralExpressionKind kind;
		private string stringValue;
		
		/// <summary>
		/// Returns the unique identifier for the node type.
		/// </summary>
		public override int Id {
			get {
				return PythonAstNodeId.LiteralExpression;
			}
		}
		
		#region Parser Slot Mappings
		
		/// <summary>
		/// Gets or sets the kind.
		/// </summary>
		public LiteralExpressionKind Kind {
			get {
				return this.kind;
			}
			set {
				this.kind = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the StringValue.
		/// </summary>
		public string StringValue {
			get {
				return this.stringValue;
			}
			set {
				this.stringValue = value;
			}
		}
		#endregion
	}
}
