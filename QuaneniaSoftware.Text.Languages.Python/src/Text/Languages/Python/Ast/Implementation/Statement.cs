using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
	/// <summary>
	/// Represents a statement.
	/// </summary>
	[GeneratedCode("LanguageDesigner", "25.1.1.0")]
	public class Statement : AstNodeBase {
		
		/// <summary>
		/// Gets the ID of the node.
		/// </summary>
		public override int Id {
			[DebuggerStepThrough]
			get {
				return PythonAstNodeId.Statement;
			}
		}
		
		
		public Statement() : base() {
		}
		
	} // Statement
} // QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
