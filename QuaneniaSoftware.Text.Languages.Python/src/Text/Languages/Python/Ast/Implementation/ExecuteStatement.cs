using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
  /// <summary>
  /// Represents an execute statement.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class ExecuteStatement : Statement {
    private Expression mCodeExpression;
    private Expression mGlobalsExpression;
    private Expression mLocalsExpression;
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.ExecuteStatement;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the CodeExpression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression CodeExpression {
      get {
        return this.mCodeExpression;
      }
      set {
        if ((this.mCodeExpression != value)) {
          this.mCodeExpression = value;
        }
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the GlobalsExpression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression GlobalsExpression {
      get {
        return this.mGlobalsExpression;
      }
      set {
        this.mGlobalsExpression = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the LocalsExpression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression LocalsExpression {
      get {
        return this.mLocalsExpression;
      }
      set {
        if ((this.mLocalsExpression != value)) {
          this.mLocalsExpression = value;
        }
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
      if ((this.mCodeExpression != default(Object))) {
        yield return this.mCodeExpression;
      }
      if ((this.mGlobalsExpression != default(Object))) {
        yield return this.mGlobalsExpression;
      }
      if ((this.mLocalsExpression != default(Object))) {
        yield return this.mLocalsExpression;
      }
    }
  }
}
