namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System.Collections.Generic;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class Parameter : AstNodeBase
{
	private Expression annotationExpression;
	private System.Collections.Generic.IList<Parameter> childParameters;
	private Expression initializerExpression;
	private ParameterKind kind;
	private SimpleName name;

	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.Parameter;

	/// <summary>
	/// Gets or sets an AST node representing the annotation.
	/// </summary>
	public Expression AnnotationExpression
	{
		get => annotationExpression;
		set => annotationExpression = value;
	}

	/// <summary>
	/// Gets a generic list of <see cref="Parameter"/> values.
	/// </summary>
	public System.Collections.Generic.IList<Parameter> ChildParameters
	{
		get
		{
			if (childParameters == null)
				childParameters = new System.Collections.Generic.List<Parameter>();
			return childParameters;
		}
	}

	/// <summary>
	/// Gets a value indicating whether the collection has any children.
	/// </summary>
	public bool HasChildParameters
	{
		get
		{
			if (childParameters == null)
				return false;
			return childParameters.Count > 0;
		}
	}

	/// <summary>
	/// Gets or sets an AST node representing the initializer.
	/// </summary>
	public Expression InitializerExpression
	{
		get => initializerExpression;
		set => initializerExpression = value;
	}

	/// <summary>
	/// Gets or sets the kind of parameter identified by a <see cref="ParameterKind"/> value.
	/// </summary>
	public ParameterKind Kind
	{
		get => this.kind;
		set
		{
			if (this.kind != value)
			{
				this.kind = value;
			}
		}
	}

	/// <summary>
	/// Gets or sets an AST node representing the name.
	/// </summary>
	public SimpleName Name
	{
		get => name;
		set
		{
			if (name != value)
				name = value;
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
		if (name != null)
			yield return name;
		if (childParameters != null)
		{
			foreach (var item in childParameters)
			{
				if (item != null)
					yield return item;
			}
		}
		if (initializerExpression != null)
			yield return initializerExpression;
		if (annotationExpression != null)
			yield return annotationExpression;
		yield break;
	}
}
