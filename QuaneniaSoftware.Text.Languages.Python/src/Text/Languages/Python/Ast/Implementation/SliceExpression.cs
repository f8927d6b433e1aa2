using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a slice expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class SliceExpression : Expression {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.SliceExpression;
			}
		}

		/// <summary>
		///Gets the value of the <c>Items</c> property.
		/// </summary>
		public IList<SliceItem> Items {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				if (this.items == null) {
				   this.items = new List<SliceItem>();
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
		
				
		/// <summary>
		///Gets or sets the value of the <c>TargetExpression</c> property.
		/// </summary>
		public Expression TargetExpression {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.targetExpression;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.targetExpression = value;
			}
		}
		
		
		[DebuggerStepThrough]
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
			   while (baseEnumerator.MoveNext())
			      yield return baseEnumerator.Current;
			}
			if (this.targetExpression != null) yield return this.targetExpression;
			if (this.items != null) {
			   foreach (SliceItem item in this.items) {
			      if (item != null) yield return item;
			   }
			}
		}
		
		public SliceExpression() : base() {
		}
		
		#region Private Members

		#region Fields
		
		private IList<SliceItem> items;
		
		private Expression targetExpression;
		
		#endregion
		
		#endregion
		
	} // SliceExpression
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
