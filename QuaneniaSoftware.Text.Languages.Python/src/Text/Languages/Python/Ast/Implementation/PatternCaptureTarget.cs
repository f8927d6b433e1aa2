namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation;

using System;
using System.Globalization;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Parsing.Implementation;
using QuaneniaSoftware.Text.Utility;

/// <summary>Represents an AST node that can include children.</summary>
[System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
public class PatternCaptureTarget : Pattern
{
	private string text;

	/// <summary>Gets the unique numeric identifier of the node type.</summary>
	public override int Id => PythonAstNodeId.PatternCaptureTarget;

	/// <summary>
	/// Gets or sets the text.
	/// </summary>
	public string Text
	{
		get => this.text;
		set
		{
			if (this.text != value)
			{
				this.text = value;
			}
		}
	}

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public PatternCaptureTarget()
	{
	}

	/// <summary>
	/// Initializes a new instance.
	/// </summary>
	public PatternCaptureTarget(string text)
		: this()
	{
		this.Text = text;
	}

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	/// <returns>
	/// A string that represents the current object.
	/// </returns>
	public override string ToString()
	{
		return this.Text;
	}

	/// <summary>
	/// Gets or sets a string that represents the node's value.
	/// </summary>
	/// <returns>
	/// A string that represents the node's value.
	/// </returns>
	public override string Value
	{
		get => string.Format(System.Globalization.CultureInfo.CurrentCulture, QuaneniaSoftware.Internal.ResourceCipher.ReadString(78358), base.GetType().Name, this.ToString());
		set => throw new NotSupportedException();
	}
}
