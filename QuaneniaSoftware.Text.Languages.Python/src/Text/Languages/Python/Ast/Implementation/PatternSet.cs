namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class PatternSet : Pattern
{
	private System.Collections.Generic.IList<Pattern> childPatterns;
	private PatternCaptureTarget target;

	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.PatternSet;

	/// <summary>
	/// Gets a generic list of <see cref="Pattern"/> values.
	/// </summary>
	public System.Collections.Generic.IList<Pattern> ChildPatterns
	{
		get
		{
			if (childPatterns == null)
				childPatterns = new System.Collections.Generic.List<Pattern>();
			return childPatterns;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the collection has any children.
	/// </summary>
	public bool HasChildPatterns
	{
		get
		{
			if (childPatterns != null)
			{
				if (childPatterns.Count > 0)
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Gets or sets an AST node representing the target.
	/// </summary>
	public PatternCaptureTarget Target
	{
		get => target;
		set
		{
			if (target != value)
				target = value;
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
		if (childPatterns != null)
		{
			foreach (var item in childPatterns)
			{
				if (item != null)
					yield return item;
			}
		}
		if (target != null)
			yield return target;
		yield break;
	}
}
