namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python.Ast;
using QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Utility;
using __System = global::System;
using __QuaneniaSoftware_Text_Implementation = global::QuaneniaSoftware.Text.Implementation;
using __QuaneniaSoftware_Text_Languages_Python_Ast = global::QuaneniaSoftware.Text.Languages.Python.Ast;
using __QuaneniaSoftware_Text_Parsing = global::QuaneniaSoftware.Text.Parsing;
using __QuaneniaSoftware_Text_Parsing_Implementation = global::QuaneniaSoftware.Text.Parsing.Implementation;
using __QuaneniaSoftware_Text_Utility = global::QuaneniaSoftware.Text.Utility;

/// <summary>
/// Represents a declaration node.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class DeclarationBase : Statement {
    private BlockStatement fBody;
    /// <summary>
    /// Created lazily by the Decorators getter; stays null until that getter is first read.
    /// </summary>
    private IList<Decorator> fDecorators;
    private SimpleName fName;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        // Fixed template number for this node type, between the continue statement's 14019 and the
        // decorator's 14021.
        get { return PythonAstNodeId.DeclarationBase; }
    }
    
    #region Body
    /// <summary>
    /// Gets or sets the body node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>body</c> bound role.
    /// </remarks>
    /// <value>
    /// The body node.
    /// </value>
    public BlockStatement Body {
        get { return this.fBody; }
        set { this.fBody = value; }
    }
    #endregion // Body
    
    #region Decorators
    /// <summary>
    /// Gets the child <c><![CDATA[IList<Decorator>]]></c> node collection.
    /// </summary>
    /// <value>
    /// The child <c><![CDATA[IList<Decorator>]]></c> node collection.
    /// </value>
    public IList<Decorator> Decorators {
        get {
            // Reading Decorators allocates an empty list on first access, so the getter never
            // returns null.
            if (this.fDecorators == null) 
                this.fDecorators = new List<Decorator>();
            return this.fDecorators;
        }
    }
    #endregion // Decorators
    
    #region HasDecorators
    /// <summary>
    /// Gets whether there are any items in <see cref="Decorators"/>.
    /// </summary>
    /// <value>
    /// <c>true</c> if there are any items in <see cref="Decorators"/>; otherwise, <c>false</c>.
    /// </value>
    public bool HasDecorators {
        // Reads the field directly, not the Decorators getter, so checking for decorators never
        // allocates the list.
        get { return ((this.fDecorators != null) && (this.fDecorators.Count > 0)); }
    }
    #endregion // HasDecorators
    
    #region Name
    /// <summary>
    /// Gets or sets the name node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>name</c> bound role.
    /// </remarks>
    /// <value>
    /// The name node.
    /// </value>
    public SimpleName Name {
        get { return this.fName; }
        set { this.fName = value; }
    }
    #endregion // Name
    
    /// <summary>
    /// Child order is name, then decorators in list order, then body, independent of the field
    /// order.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        if (this.fName != null) 
            yield return this.fName;
        // A null list yields no decorator children, the same as an empty one.
        if (this.fDecorators != null) {
            foreach (IAstNode childNode in this.fDecorators) {
                // Null entries in the list are skipped, so the child count can be less than
                // Decorators.Count.
                if (childNode != null) 
                    yield return childNode;
            }
        }
        if (this.fBody != null) 
            yield return this.fBody;
    }
    
    public DeclarationBase() {}
}
