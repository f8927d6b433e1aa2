/*
 * Models a decorator as an AST node that wraps a single expression. Unlike the statement nodes, it
 * derives directly from AstNodeBase. DeclarationBase keeps a list of these nodes, and each one
 * lists its base children first and then its expression.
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
/// Represents a <c>decorator</c> node.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class Decorator : AstNodeBase {
    /// <summary>
    /// Backing field for Expression; it stays null until assigned, and the setter stores any value,
    /// including null, without checks.
    /// </summary>
    private Expression fExpression;
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        get { return PythonAstNodeId.Decorator; }
    }
    
    #region Expression
    /// <summary>
    /// Gets or sets the <see cref="Expression"/> node.
    /// </summary>
    /// <value>
    /// The <see cref="Expression"/> node.
    /// </value>
    public Expression Expression {
        get { return this.fExpression; }
        set { this.fExpression = value; }
    }
    #endregion // Expression
    
    /// <summary>
    /// Runs lazily as an iterator. Neither the base enumerator nor the expression field is read
    /// until MoveNext is first called, so the result reflects the field at that moment.
    /// </summary>
    protected override __System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator() {
        __System.Collections.Generic.IEnumerator<IAstNode> baseEnumerator = base.GetChildrenEnumerator();
        // A null base enumerator is skipped rather than dereferenced, so it adds no children.
        if (baseEnumerator != null) {
            while (baseEnumerator.MoveNext())
                yield return baseEnumerator.Current;
        }
        // A decorator with no expression set yields only its inherited children, possibly none.
        if (this.fExpression != null) 
            yield return this.fExpression;
    }
    
    public Decorator() {}
}
