using System.Collections.Generic;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// AST node for a lambda expression.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class LambdaExpression : Expression {
		
		// Fields
		private Expression childExpression;
		private System.Collections.Generic.IList<Parameter> parameters;
		
		/// <summary>
		/// Returns the unique identifier for the node type.
		/// </summary>
		public override int Id {
			get {
				return PythonAstNodeId.LambdaExpression;
			}
		}
		
		#region Parser Slot Mappings
		
		/// <summary>
		/// Gets or sets the child expression.
		/// </summary>
		public Expression ChildExpression {
			get {
				return this.childExpression;
			}
			set {
				this.childExpression = value;
			}
		}
		
		/// <summary>
		/// Gets the list of parameters.
		/// </summary>
		public System.Collections.Generic.IList<Parameter> Parameters {
			get {
				if ((this.parameters == null)) {
					this.parameters = new System.Collections.Generic.List<Parameter>();
				}
				return this.parameters;
			}
		}
		
		/// <summary>
		/// Determines whether the list of parameters contains children.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the list of parameters contains children; otherwise, <c>false</c>.
		/// </returns>
		public bool HasParameters {
			get {
				if (((this.parameters != null) 
							&& (this.parameters.Count > 0))) {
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
			if ((this.parameters != null)) {
				System.Collections.Generic.IEnumerator<Parameter> mdotNET = this.parameters.GetEnumerator();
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
			if ((this.childExpression != null)) {
				yield return this.childExpression;
			}
			yield break;
		}
	}
}
