namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

/// <summary>Represents a try statement from a Python code document.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class TryStatement : Statement
{
  /// <summary>The else statement.</summary>
  private Statement elseStatementField;

  /// <summary>The except clauses.</summary>
  private System.Collections.Generic.IList<TryStatementExceptClause> exceptClausesField;

  /// <summary>The executed statement.</summary>
  private Statement executedStatementField;

  /// <summary>The finally statement.</summary>
  private Statement finallyStatementField;

  /// <summary>
  /// Gets the unique integer identifying this node type.
  /// </summary>
  /// <value>An integer value.</value>
  public override int Id
  {
    get { return PythonAstNodeId.TryStatement; }
  }

  /// <summary>Gets or sets the else statement.</summary>
  /// <value>The else statement.</value>
  public Statement ElseStatement
  {
    get { return this.elseStatementField; }
    set { this.elseStatementField = value; }
  }

  /// <summary>Gets the except clauses.</summary>
  /// <value>A collection of <see cref="TryStatementExceptClause"/> instances.</value>
  public System.Collections.Generic.IList<TryStatementExceptClause> ExceptClauses
  {
    get
    {
      if (this.exceptClausesField == null)
        this.exceptClausesField = new System.Collections.Generic.List<TryStatementExceptClause>();
      return this.exceptClausesField;
    }
  }

  /// <summary>Gets a value indicating whether there are any except clauses.</summary>
  /// <value>true if there are any except clauses; otherwise, false.</value>
  public bool HasExceptClauses
  {
    get { return (this.exceptClausesField != null) && (this.exceptClausesField.Count > 0); }
  }

  /// <summary>Gets or sets the executed statement.</summary>
  /// <value>The executed statement.</value>
  public Statement ExecutedStatement
  {
    get { return this.executedStatementField; }
    set { this.executedStatementField = value; }
  }

  /// <summary>Gets or sets the finally statement.</summary>
  /// <value>The finally statement.</value>
  public Statement FinallyStatement
  {
    get { return this.finallyStatementField; }
    set { this.finallyStatementField = value; }
  }

  /// <summary>
  /// Gets the child nodes.
  /// </summary>
  /// <returns>An enumerator that can be used to iterate through the child nodes.</returns>
  protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator()
  {
    var baseChildren = base.GetChildrenEnumerator();
    if (baseChildren != null)
    {
      while (baseChildren.MoveNext())
        yield return baseChildren.Current;
    }
    if (this.executedStatementField != null)
      yield return this.executedStatementField;
    if (this.exceptClausesField != null)
    {
      foreach (var item in this.exceptClausesField)
        if (item != null)
          yield return item;
    }
    if (this.elseStatementField != null)
      yield return this.elseStatementField;
    if (this.finallyStatementField != null)
      yield return this.finallyStatementField;
  }
}
