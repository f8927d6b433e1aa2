using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a set expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class SetExpression : Expression {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.SetExpression;
			}
		}

		/// <summary>
		///Gets the value of the <c>Items</c> property.
		/// </summary>
		public IList<Expression> Items {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				if (this.items == null) {
				   this.items = new List<Expression>();
				}
				return this.items;
			}
		}
		
			/// <summary>
			/// Gets a value indicating whether the field contains one or more elements.
			/// </summary>
			public bool HasItems {
				[DebuggerStepThrough]
				get {
					if (this.items != null && this.items.Count > 0)
					{
						return true;
					}
					return false;
				}
			}
		
		
		[DebuggerStepThrough]
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
			   while (baseEnumerator.MoveNext())
			      yield return baseEnumerator.Current;
			}
			if (this.items != null) {
			   foreach (Expression item in this.items) {
			      if (item != null) yield return item;
			   }
			}
		}
		
		public SetExpression() : base() {
		}
		
		#region Private Members

		#region Fields
		
		private IList<Expression> items;
		
		#endregion
		
		#endregion
		
	} // SetExpression
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
