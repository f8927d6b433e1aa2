namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

/// <summary>Represents a string conversion expression from a Python code document.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class StringConversionExpression : Expression
{
  /// <summary>The expression.</summary>
  private Expression expressionField;

  /// <summary>
  /// Gets the unique integer identifying this node type.
  /// </summary>
  /// <value>An integer value.</value>
  public override int Id
  {
    get { return PythonAstNodeId.StringConversionExpression; }
  }

  /// <summary>Gets or sets the expression.</summary>
  /// <value>The expression.</value>
  public Expression ChildExpression
  {
    get { return this.expressionField; }
    set { this.expressionField = value; }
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
    if (this.expressionField != null)
      yield return this.expressionField;
  }
}
