namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

/// <summary>Represents a Python "try" statement except clause in a code document.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class TryStatementExceptClause : QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase
{
  /// <summary>The condition expression.</summary>
  private Expression conditionExpressionField;

  /// <summary>The statement.</summary>
  private Statement statementField;

  /// <summary>The target expression.</summary>
  private Expression targetExpressionField;

  /// <summary>
  /// Gets the unique integer identifying this node type.
  /// </summary>
  /// <value>An integer value.</value>
  public override int Id
  {
    get { return PythonAstNodeId.TryStatementExceptClause; }
  }

  /// <summary>Gets or sets the condition expression.</summary>
  /// <value>The condition expression.</value>
  public Expression ConditionExpression
  {
    get { return this.conditionExpressionField; }
    set { this.conditionExpressionField = value; }
  }

  /// <summary>Gets or sets the statement.</summary>
  /// <value>The statement.</value>
  public Statement Statement
  {
    get { return this.statementField; }
    set { this.statementField = value; }
  }

  /// <summary>Gets or sets the target expression.</summary>
  /// <value>The target expression.</value>
  public Expression TargetExpression
  {
    get { return this.targetExpressionField; }
    set { this.targetExpressionField = value; }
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
    if (this.conditionExpressionField != null)
      yield return this.conditionExpressionField;
    if (this.targetExpressionField != null)
      yield return this.targetExpressionField;
    if (this.statementField != null)
      yield return this.statementField;
  }
}
