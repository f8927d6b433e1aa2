namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class Pattern : AstNodeBase
{
	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.Pattern;
}
