/*
 * Models an "if" clause of a comprehension as an AST node that holds one condition expression and
 * reports a fixed node identifier. Child enumeration yields whatever the base clause type reports
 * first and then the condition, so a tree walker sees inherited children before this node's own.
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
/// Represents an "if" <c>comprehension</c> clause.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class ComprehensionIf : ComprehensionClauseBase {
    /// <summary>
    /// Backing field for ConditionExpression; it stays null until assigned, and the setter stores
    /// any value, including null, without checks.
    /// </summary>
    private Expression fConditionExpression;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        get { return PythonAstNodeId.ComprehensionIf; }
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
    
    /// <summary>
    /// This is a C# iterator, so none of its body runs until the caller first calls MoveNext,
    /// including the call to the base enumerator. A condition assigned before that point is the one
    /// that gets yielded.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        // A null base enumerator adds no children. A clause with no inherited children and no
        // condition therefore yields an empty sequence.
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        // The condition comes last and only when non-null, so it adds at most one child after the
        // inherited ones.
        if (this.fConditionExpression != null) 
            yield return this.fConditionExpression;
    }
    
    public ComprehensionIf() {}
}
