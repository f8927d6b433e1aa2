using System.Collections.Generic;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// AST node for a match statement.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class MatchStatement : Statement {
		
		// Fields
		private System.Collections.Generic.IList<CaseBlock> caseBlocks;
		private Expression subjectExpression;
		
		/// <summary>
		/// Returns the unique identifier for the node type.
		/// </summary>
		public override int Id {
			get {
				return PythonAstNodeId.MatchStatement;
			}
		}
		
		#region Parser Slot Mappings
		
		/// <summary>
		/// Gets the list of case blocks.
		/// </summary>
		public System.Collections.Generic.IList<CaseBlock> CaseBlocks {
			get {
				if ((this.caseBlocks == null)) {
					this.caseBlocks = new System.Collections.Generic.List<CaseBlock>();
				}
				return this.caseBlocks;
			}
		}
		
		/// <summary>
		/// Determines whether the list of case blocks contains children.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the list of case blocks contains children; otherwise, <c>false</c>.
		/// </returns>
		public bool HasCaseBlocks {
			get {
				if (((this.caseBlocks != null) 
							&& (this.caseBlocks.Count > 0))) {
					return true;
				}
				else {
					return false;
				}
			}
		}
		
		/// <summary>
		/// Gets or sets the SubjectExpression.
		/// </summary>
		public Expression SubjectExpression {
			get {
				return this.subjectExpression;
			}
			set {
				this.subjectExpression = value;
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
			if ((this.subjectExpression != null)) {
				yield return this.subjectExpression;
			}
			if ((this.caseBlocks != null)) {
				System.Collections.Generic.IEnumerator<CaseBlock> mdotNET = this.caseBlocks.GetEnumerator();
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
