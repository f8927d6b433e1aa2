using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a star expression.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class StarExpression : Expression {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.StarExpression;
			}
		}
				
		/// <summary>
		///Gets or sets the value of the <c>ChildExpression</c> property.
		/// </summary>
		public Expression ChildExpression {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.childExpression;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.childExpression = value;
			}
		}
		
				
		/// <summary>
		///Gets or sets the value of the <c>Level</c> property.
		/// </summary>
		public int Level {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.level;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.level = value;
			}
		}
		
		
		[DebuggerStepThrough]
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
			   while (baseEnumerator.MoveNext())
			      yield return baseEnumerator.Current;
			}
			if (this.childExpression != null) yield return this.childExpression;
		}
		
		public StarExpression() : base() {
			this.Level = 1;
		}
		
		#region Private Members

		#region Fields
		
		private Expression childExpression;
		
		private int level;
		
		#endregion
		
		#endregion
		
	} // StarExpression
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
