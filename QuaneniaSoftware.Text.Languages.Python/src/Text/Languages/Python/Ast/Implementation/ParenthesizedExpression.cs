namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class ParenthesizedExpression : Expression
{
	private Expression childExpression;

	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.ParenthesizedExpression;

	/// <summary>
	/// Gets or sets an AST node representing the child expression.
	/// </summary>
	public Expression ChildExpression
	{
		get => childExpression;
		set => childExpression = value;
	}

	/// <summary>Returns an enumerator that iterates through the children.</summary>
	/// <returns>An object that can be used to iterate through the collection.</returns>
	protected override System.Collections.Generic.IEnumerator<IAstNode> GetChildrenEnumerator()
	{
		var baseEnumerator = base.GetChildrenEnumerator();
		if (baseEnumerator != null)
		{
			while (baseEnumerator.MoveNext())
				yield return baseEnumerator.Current;
		}
		if (childExpression != null)
			yield return childExpression;
		yield break;
	}
}
