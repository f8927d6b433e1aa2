using System;
using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {
  /// <summary>
  /// Represents a dictionary expression.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class DictionaryExpression : Expression {
    private System.Collections.Generic.IList<Expression> mItems;
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.DictionaryExpression;
      }
    }
    
    /// <summary>
    /// Gets a collection containing all items.
    /// </summary>
    /// <value>An <see cref="IList{Expression}"/> object.</value>
    public System.Collections.Generic.IList<Expression> Items {
      get {
        if (this.mItems == default(System.Collections.Generic.IList<Expression>)) {
          this.mItems = new System.Collections.Generic.List<Expression>();
        }
        return this.mItems;
      }
    }
    
    /// <summary>
    /// Gets a value indicating if the node has items.
    /// </summary>
    /// <value><c>true</c> if the node has items; otherwise, <c>false</c>.</value>
    public bool HasItems {
      get {
        if ((mItems == default(Object))) {
          return false;
        }
        if ((this.mItems.Count > 0)) {
          return true;
        }
        return false;
      }
    }
    
    /// <summary>
    /// An enumerator that allows foreach to be used to get children nodes.
    /// </summary>
    /// <returns>An <see cref="IEnumerator{IAstNode}" /> object.</returns>
    protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
      System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator;
      Expression item;
      baseEnumerator = base.GetChildrenEnumerator();
      if ((baseEnumerator != default(Object))) {
        for (
        ; baseEnumerator.MoveNext(); 
        ) {
          yield return baseEnumerator.Current;
        }
      }
      if ((this.mItems != default(Object))) {
        var items = this.mItems.GetEnumerator();
        try {
          while (items.MoveNext()) {
            item = items.Current;
            if ((item != default(Object))) {
              yield return item;
            }
          }
        }
        finally {
          items.Dispose();
        }
      }
    }
  }
}
