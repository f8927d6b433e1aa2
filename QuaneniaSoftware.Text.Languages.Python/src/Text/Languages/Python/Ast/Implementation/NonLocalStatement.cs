namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class NonLocalStatement : Statement
{
	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.NonLocalStatement;

	private System.Collections.Generic.IList<SimpleName> names;

	/// <summary>
	/// Gets a generic list of <see cref="SimpleName"/> values.
	/// </summary>
	public System.Collections.Generic.IList<SimpleName> Names
	{
		get
		{
			if (names == null)
				names = new System.Collections.Generic.List<SimpleName>();
			return names;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the collection has any children.
	/// </summary>
	public bool HasNames
	{
		get
		{
			if (names == null)
				return false;
			return names.Count > 0;
		}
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
		if (names != null)
		{
			foreach (var item in names)
			{
				if (item != null)
					yield return item;
			}
		}
		yield break;
	}
}
