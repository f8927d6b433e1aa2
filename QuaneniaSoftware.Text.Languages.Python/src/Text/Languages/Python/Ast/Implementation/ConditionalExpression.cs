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
/// Represents a <c>conditional expression</c> node.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class ConditionalExpression : Expression {
    /// <summary>
    /// Each of the three parts may be null independently; the enumerator skips any that are unset.
    /// </summary>
    private Expression fConditionExpression;
    private Expression fFalseExpression;
    private Expression fTrueExpression;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        // Fixed template number for this node type; changing it would break anything matching
        // nodes by number.
        get { return PythonAstNodeId.ConditionalExpression; }
    }
    
    #region ConditionExpression
    /// <summary>
    /// Gets or sets the <c>condition expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>condition_expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>condition expression</c> node.
    /// </value>
    public Expression ConditionExpression {
        get { return this.fConditionExpression; }
        set { this.fConditionExpression = value; }
    }
    #endregion // ConditionExpression
    
    #region FalseExpression
    /// <summary>
    /// Gets or sets the <c>false expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>false_expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>false expression</c> node.
    /// </value>
    public Expression FalseExpression {
        get { return this.fFalseExpression; }
        set { this.fFalseExpression = value; }
    }
    #endregion // FalseExpression
    
    #region TrueExpression
    /// <summary>
    /// Gets or sets the <c>true expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>true_expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>true expression</c> node.
    /// </value>
    public Expression TrueExpression {
        get { return this.fTrueExpression; }
        set { this.fTrueExpression = value; }
    }
    #endregion // TrueExpression
    
    /// <summary>
    /// Child order is condition, true, false, which differs from the field order (condition, false,
    /// true); consumers indexing children by position depend on this order.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        // With all three parts set, base children are followed by exactly three more; each null
        // part shortens the list by one with no placeholder.
        if (this.fConditionExpression != null) 
            yield return this.fConditionExpression;
        if (this.fTrueExpression != null) 
            yield return this.fTrueExpression;
        if (this.fFalseExpression != null) 
            yield return this.fFalseExpression;
    }
    
    public ConditionalExpression() {}
}
