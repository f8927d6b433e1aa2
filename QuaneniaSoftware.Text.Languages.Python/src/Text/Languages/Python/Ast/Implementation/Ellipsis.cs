using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
  /// <summary>
  /// Represents an ellipsis expression.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class Ellipsis : Expression {
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.Ellipsis;
      }
    }
  }
}
