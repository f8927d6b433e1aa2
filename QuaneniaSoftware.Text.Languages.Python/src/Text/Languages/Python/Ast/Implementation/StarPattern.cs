using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a star pattern.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class StarPattern : Pattern {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.StarPattern;
			}
		}
				
		/// <summary>
		///Gets or sets the value of the <c>ChildPattern</c> property.
		/// </summary>
		public Pattern ChildPattern {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.childPattern;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.childPattern = value;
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
			if (this.childPattern != null) yield return this.childPattern;
		}
		
		public StarPattern() : base() {
			this.Level = 1;
		}
		
		#region Private Members

		#region Fields
		
		private Pattern childPattern;
		
		private int level;
		
		#endregion
		
		#endregion
		
	} // StarPattern
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
