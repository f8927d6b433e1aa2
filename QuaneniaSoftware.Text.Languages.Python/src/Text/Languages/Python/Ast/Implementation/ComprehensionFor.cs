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
/// Represents a "for" <c>comprehension</c> clause.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class ComprehensionFor : ComprehensionClauseBase {
    /// <summary>
    /// Null until a parser or caller assigns it; the children enumerator skips it while null, so a
    /// partly built clause still walks without error.
    /// </summary>
    private Expression fElementExpression;
    private Expression fEnumerableExpression;
    /// <summary>
    /// Plain flag with no child node; it never appears in the child enumeration.
    /// </summary>
    private bool fIsAsync;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        // Fixed template number for this node type; it must stay distinct from the other node
        // types, which run on from 14017 upward.
        get { return PythonAstNodeId.ComprehensionFor; }
    }
    
    #region ElementExpression
    /// <summary>
    /// Gets or sets the <c>element expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>element_expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>element expression</c> node.
    /// </value>
    public Expression ElementExpression {
        get { return this.fElementExpression; }
        set { this.fElementExpression = value; }
    }
    #endregion // ElementExpression
    
    #region EnumerableExpression
    /// <summary>
    /// Gets or sets the <c>enumerable expression</c> node.
    /// </summary>
    /// <remarks>
    /// This property represents the <c>enumerable_expression</c> bound role.
    /// </remarks>
    /// <value>
    /// The <c>enumerable expression</c> node.
    /// </value>
    public Expression EnumerableExpression {
        get { return this.fEnumerableExpression; }
        set { this.fEnumerableExpression = value; }
    }
    #endregion // EnumerableExpression
    
    #region IsAsync
    /// <summary>
    /// Gets or sets whether this clause is async.
    /// </summary>
    /// <remarks>
    /// This property represents the value of the <c>IsAsync</c> property.
    /// </remarks>
    /// <value>
    /// The value of the <c>IsAsync</c> property.
    /// </value>
    public bool IsAsync {
        get { return this.fIsAsync; }
        set { this.fIsAsync = value; }
    }
    #endregion // IsAsync
    
    /// <summary>
    /// Yields base children first, then the element expression, then the enumerable expression, so
    /// consumers relying on child order see the element before the source it is drawn from.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        // Null parts are skipped rather than yielded, so the child count varies from zero to two
        // plus whatever the base supplies.
        if (this.fElementExpression != null) 
            yield return this.fElementExpression;
        if (this.fEnumerableExpression != null) 
            yield return this.fEnumerableExpression;
    }
    
    public ComprehensionFor() {}
}
