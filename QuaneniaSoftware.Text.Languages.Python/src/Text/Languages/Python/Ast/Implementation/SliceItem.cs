using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a slice item.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class SliceItem : AstNodeBase {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.SliceItem;
			}
		}
				
		/// <summary>
		///Gets or sets the value of the <c>HasFirstColon</c> property.
		/// </summary>
		public bool HasFirstColon {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.hasFirstColon;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.hasFirstColon = value;
			}
		}
		
				
		/// <summary>
		///Gets or sets the value of the <c>HasSecondColon</c> property.
		/// </summary>
		public bool HasSecondColon {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.hasSecondColon;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.hasSecondColon = value;
			}
		}
		
				
		/// <summary>
		///Gets or sets the value of the <c>LowerBoundExpression</c> property.
		/// </summary>
		public Expression LowerBoundExpression {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.lowerBoundExpression;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.lowerBoundExpression = value;
			}
		}
		
				
		/// <summary>
		///Gets or sets the value of the <c>StrideExpression</c> property.
		/// </summary>
		public Expression StrideExpression {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.strideExpression;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.strideExpression = value;
			}
		}
		
				
		/// <summary>
		///Gets or sets the value of the <c>UpperBoundExpression</c> property.
		/// </summary>
		public Expression UpperBoundExpression {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.upperBoundExpression;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.upperBoundExpression = value;
			}
		}
		
		
		[DebuggerStepThrough]
		protected override IEnumerator<IAstNode> GetChildrenEnumerator() {
			IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
			if (baseEnumerator != null) {
			   while (baseEnumerator.MoveNext())
			      yield return baseEnumerator.Current;
			}
			if (this.lowerBoundExpression != null) yield return this.lowerBoundExpression;
			if (this.upperBoundExpression != null) yield return this.upperBoundExpression;
			if (this.strideExpression != null) yield return this.strideExpression;
		}
		
		public SliceItem() : base() {
		}
		
		#region Private Members

		#region Fields
		
		private bool hasFirstColon;
		
		private bool hasSecondColon;
		
		private Expression lowerBoundExpression;
		
		private Expression strideExpression;
		
		private Expression upperBoundExpression;
		
		#endregion
		
		#endregion
		
	} // SliceItem
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
