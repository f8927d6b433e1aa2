namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

/// <summary>Represents a tuple expression from a Python code document.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class TupleExpression : Expression
{
  /// <summary>The items.</summary>
  private System.Collections.Generic.IList<Expression> itemsField;

  /// <summary>
  /// Gets the unique integer identifying this node type.
  /// </summary>
  /// <value>An integer value.</value>
  public override int Id
  {
    get { return PythonAstNodeId.TupleExpression; }
  }

  /// <summary>Gets the items.</summary>
  /// <value>A collection of <see cref="Expression"/> instances.</value>
  public System.Collections.Generic.IList<Expression> Items
  {
    get
    {
      if (this.itemsField == null)
        this.itemsField = new System.Collections.Generic.List<Expression>();
      return this.itemsField;
    }
  }

  /// <summary>Gets a value indicating whether there are any items.</summary>
  /// <value>true if there are any items; otherwise, false.</value>
  public bool HasItems
  {
    get { return (this.itemsField != null) && (this.itemsField.Count > 0); }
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
    if (this.itemsField != null)
    {
      foreach (var item in this.itemsField)
        if (item != null)
          yield return item;
    }
  }
}
