namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

/// <summary>Represents a subscription expression from a Python code document.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class SubscriptionExpression : Expression
{
  /// <summary>The index expression.</summary>
  private Expression indexExpressionField;

  /// <summary>The target expression.</summary>
  private Expression targetExpressionField;

  /// <summary>
  /// Gets the unique integer identifying this node type.
  /// </summary>
  /// <value>An integer value.</value>
  public override int Id
  {
    get { return PythonAstNodeId.SubscriptionExpression; }
  }

  /// <summary>Gets or sets the index expression.</summary>
  /// <value>The index expression.</value>
  public Expression IndexExpression
  {
    get { return this.indexExpressionField; }
    set { this.indexExpressionField = value; }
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
    if (this.targetExpressionField != null)
      yield return this.targetExpressionField;
    if (this.indexExpressionField != null)
      yield return this.indexExpressionField;
  }
}
