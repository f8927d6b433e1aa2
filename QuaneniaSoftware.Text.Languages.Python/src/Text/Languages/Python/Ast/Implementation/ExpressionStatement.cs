using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
  /// <summary>
  /// Represents an expression statement.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class ExpressionStatement : Statement {
    private Expression mExpression;
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.ExpressionStatement;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the Expression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression Expression {
      get {
        return this.mExpression;
      }
      set {
        this.mExpression = value;
      }
    }
    
    /// <summary>
    /// An enumerator that allows foreach to be used to get children nodes.
    /// </summary>
    /// <returns>An <see cref="IEnumerator{IAstNode}" /> object.</returns>
    protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
      System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator;
      baseEnumerator = base.GetChildrenEnumerator();
      if ((baseEnumerator != default(Object))) {
        for (
        ; baseEnumerator.MoveNext(); 
        ) {
          yield return baseEnumerator.Current;
        }
      }
      if ((this.mExpression != default(Object))) {
        yield return this.mExpression;
      }
    }
  }
}
