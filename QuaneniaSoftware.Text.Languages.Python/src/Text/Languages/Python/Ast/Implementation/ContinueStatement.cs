/*
 * Represents a continue statement as an AST node with no fields of its own. It does not override
 * child enumeration, so its children are whatever Statement reports, and only its identifier sets
 * it apart from other statements.
 */
namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System;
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
/// Represents a <c>continue statement</c> node.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode(@"LanguageDesigner", @"25.1.1.0")]
public class ContinueStatement : Statement {
    
    /// <summary>
    /// Gets the unique <see cref="AstNodeTemplate">template</see> identifier for this node.
    /// </summary>
    public override System.Int32 Id {
        // Every instance returns the same shared constant, wherever it sits in the tree.
        get { return PythonAstNodeId.ContinueStatement; }
    }
    
    /// <summary>
    /// Needs no setup, since there is no state to set.
    /// </summary>
    public ContinueStatement() {}
}
