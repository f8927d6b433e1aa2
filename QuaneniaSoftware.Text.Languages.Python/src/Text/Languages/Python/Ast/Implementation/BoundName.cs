using System;
using System.Globalization;
using QuaneniaSoftware.Text.Lexing;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents an AST node that is a symbol binding to an AST element.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
	public class BoundName : Expression {
		
		// Fields
		private string binding;
		private string original;

		/// <summary>
		/// Gets the resolved binding name.
		/// </summary>
		public string ResolvedBinding {
			get {
				if (string.IsNullOrEmpty(this.Binding) == false)
					return this.Binding;
				return this.ResolvedFirstName;
			}
		}

		/// <summary>
		/// Gets the resolved first name.
		/// </summary>
		public string ResolvedFirstName {
			get {
				if (string.IsNullOrEmpty(this.Original) == false) {
					int dotIndex = this.Original.IndexOf('.');
					if (dotIndex == -1)
						return this.Original;
					else
						return this.Original.Substring(0, dotIndex);
				}
				return null;
			}
		}

		/// <summary>
		/// Returns a description of this instance.
		/// </summary>
		/// <returns>A description of this instance.</returns>
		public override string ToString() {
			return this.Original + (!string.IsNullOrEmpty(this.Binding) ? "=>" + this.Binding : null);
		}

		/// <summary>
		/// Gets or sets the actual value of this element.
		/// </summary>
		public override string Value { 
			get {
				return string.Format(CultureInfo.CurrentCulture, "{0}: {1}", this.GetType().Name, this.ToString());
			}
			set {
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Gets the ID that identifies what this node represents.
		/// </summary>
		public override int Id { 
			get {
				return PythonAstNodeId.BoundName;
			}
		}
		
		/// <summary>
		/// Gets or sets the bound symbol name.
		/// </summary>
		public string Binding {
			get { return this.binding; }
			set { this.binding = value; }
		}

		/// <summary>
		/// Gets or sets the original name as declared in the source such as the import statement.
		/// </summary>
		public string Original {
			get { return this.original; }
			set { this.original = value; }
		}
	}
}
