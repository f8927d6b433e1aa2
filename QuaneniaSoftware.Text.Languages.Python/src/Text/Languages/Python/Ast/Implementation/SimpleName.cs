using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a simple name.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class SimpleName : Expression {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.SimpleName;
			}
		}
				
		/// <summary>
		///Gets or sets the value of the <c>Text</c> property.
		/// </summary>
		public string Text {
			[System.Diagnostics.DebuggerStepThrough]
			get {
				return this.text;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set {
				this.text = value;
			}
		}
		
		
		public SimpleName() : base() {
		}
		public SimpleName(string text) : this() {
			this.Text = text;
		}
		public override string ToString() {
			return this.Text;
		}
		public override string Value {
			get {
				return String.Format(CultureInfo.CurrentCulture, "[{0}] {1}", base.GetType().Name, this.ToString());
			}
			set {
				throw new NotSupportedException();
			}
		}
		
		#region Private Members

		#region Fields
		
		private string text;
		
		#endregion
		
		#endregion
		
	} // SimpleName
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
