using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation {

  /// <summary>
  /// Represents a from...import statement.
  /// </summary>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("LanguageDesigner", "25.1.1.0")]
  public class FromImportStatement : Statement {
    private System.Collections.Generic.IList<BoundName> mIdentifiers;
    private BoundName mModuleName;
    
    /// <summary>
    /// Gets the unique identifier for the <see cref="AstNode"/>.
    /// </summary>
    /// <value>An <see cref="int"/> value.</value>
    public override int Id {
      get {
        return PythonAstNodeId.FromImportStatement;
      }
    }
    
    /// <summary>
    /// Gets a collection containing all identifiers.
    /// </summary>
    /// <value>An <see cref="IList{BoundName}"/> object.</value>
    public System.Collections.Generic.IList<BoundName> Identifiers {
      get {
        if (this.mIdentifiers == default(System.Collections.Generic.IList<BoundName>)) {
          this.mIdentifiers = new System.Collections.Generic.List<BoundName>();
        }
        return this.mIdentifiers;
      }
    }
    
    /// <summary>
    /// Gets a value indicating if the node has identifiers.
    /// </summary>
    /// <value><c>true</c> if the node has identifiers; otherwise, <c>false</c>.</value>
    public bool HasIdentifiers {
      get {
        if ((mIdentifiers == default(Object))) {
          return false;
        }
        if ((this.mIdentifiers.Count > 0)) {
          return true;
        }
        return false;
      }
    }
    
    /// <summary>
    /// Gets or sets the value of the ModuleName.
    /// </summary>
    /// <value>A <see cref="BoundName"/> instance, or <c>null</c>.</value>
    public BoundName ModuleName {
      get {
        return this.mModuleName;
      }
      set {
        if ((this.mModuleName != value)) {
          this.mModuleName = value;
        }
      }
    }
    
    /// <summary>
    /// An enumerator that allows foreach to be used to get children nodes.
    /// </summary>
    /// <returns>An <see cref="IEnumerator{IAstNode}" /> object.</returns>
    protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
      System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator;
      BoundName identifier;
      baseEnumerator = base.GetChildrenEnumerator();
      if ((baseEnumerator != default(Object))) {
        for (
        ; baseEnumerator.MoveNext(); 
        ) {
          yield return baseEnumerator.Current;
        }
      }
      if ((this.mModuleName != default(Object))) {
        yield return this.mModuleName;
      }
      if ((this.mIdentifiers != default(Object))) {
        var identifiers = this.mIdentifiers.GetEnumerator();
        try {
          while (identifiers.MoveNext()) {
            identifier = identifiers.Current;
            if ((identifier != default(Object))) {
              yield return identifier;
            }
          }
        }
        finally {
          identifiers.Dispose();
        }
      }
    }
  }
}
