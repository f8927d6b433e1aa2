using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
  /// <summary>
  /// Represents a for statement.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class ForStatement : Statement {
    private Expression mElementExpression;
    private Statement mElseStatement;
    private Expression mEnumerableExpression;
    private bool mIsAsync;
    private Statement mLoopStatement;
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.ForStatement;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the ElementExpression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression ElementExpression {
      get {
        return this.mElementExpression;
      }
      set {
        if ((this.mElementExpression != value)) {
          this.mElementExpression = value;
        }
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the ElseStatement.
    /// </summary>
    /// <value>A <see cref="Statement"/> instance, or <c>null</c>.</value>
    public Statement ElseStatement {
      get {
        return this.mElseStatement;
      }
      set {
        this.mElseStatement = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the EnumerableExpression.
    /// </summary>
    /// <value>An <see cref="Expression"/> instance, or <c>null</c>.</value>
    public Expression EnumerableExpression {
      get {
        return this.mEnumerableExpression;
      }
      set {
        this.mEnumerableExpression = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the IsAsync.
    /// </summary>
    /// <value>A <see cref="bool"/> value.</value>
    public bool IsAsync {
      get {
        return this.mIsAsync;
      }
      set {
        this.mIsAsync = value;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the LoopStatement.
    /// </summary>
    /// <value>A <see cref="Statement"/> instance, or <c>null</c>.</value>
    public Statement LoopStatement {
      get {
        return this.mLoopStatement;
      }
      set {
        if ((this.mLoopStatement != value)) {
          this.mLoopStatement = value;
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
      if ((this.mElementExpression != default(Object))) {
        yield return this.mElementExpression;
      }
      if ((this.mEnumerableExpression != default(Object))) {
        yield return this.mEnumerableExpression;
      }
      if ((this.mLoopStatement != default(Object))) {
        yield return this.mLoopStatement;
      }
      if ((this.mElseStatement != default(Object))) {
        yield return this.mElseStatement;
      }
    }
  }
}
