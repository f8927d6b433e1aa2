/*
 * Models a delete statement as a Statement node that holds one target expression under a fixed
 * node identifier. Its children are produced lazily, with those inherited from Statement first and
 * then the expression when it is set.
 */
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
/// Represents a <c>delete statement</c> node.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class DeleteStatement : Statement {
    /// <summary>
    /// Backing field for Expression; it stays null until assigned, and a null value is left out of
    /// the child enumeration instead of being yielded.
    /// </summary>
    private Expression fExpression;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        // This is a shared constant, so every delete statement reports the same identifier.
        get { return PythonAstNodeId.DeleteStatement; }
    }
    
    #region Expression
    /// <summary>
    /// Gets or sets the <c>expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>expression</c> node.
    /// </value>
    public Expression Expression {
        get { return this.fExpression; }
        set { this.fExpression = value; }
    }
    #endregion // Expression
    
    /// <summary>
    /// As an iterator, this body starts running only on the first MoveNext. Assigning Expression
    /// after enumeration has begun can still change the result if the final check has not yet been
    /// reached.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        // A null base enumerator means Statement contributes no children, and enumeration goes on
        // to this node's own expression.
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        // The expression is yielded last, so a node with no inherited children yields at most one
        // child.
        if (this.fExpression != null) 
            yield return this.fExpression;
    }
    
    public DeleteStatement() {}
}
