using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="IFunctionResolverResult"/>.
	/// </summary>
	internal class FunctionContentProvider : SnippetProviderBase, IParameterizedContentProvider
	{
		/// <summary>
		/// Set once in the constructor and never changed, so each instance always renders the same
		/// function with the same options.
		/// </summary>
		private PythonDocstringDisplayMode docstringDisplayMode;
		private bool showAccessModifier;
		private bool showDeclaringModule;
		private IFunctionResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">The associated <see cref="IHighlightingStyleRegistry"/>.</param>
		/// <param name="resolverResult">The associated <see cref="IFunctionResolverResult"/>.</param>
		/// <param name="showAccessModifier">If <c>true</c> the access modifier of the function is shown, otherwise it is not.</param>
		/// <param name="docstringDisplayMode">When displaying the description of the function, indicates how to handle any pydoc tags.</param>
		/// <param name="showDeclaringModule">If <c>true</c> the module in which the reference is declared will appear in the content HTML, otherwise it is not.</param>
		public FunctionContentProvider(IHighlightingStyleRegistry styleRegistry, IFunctionResolverResult resolverResult, bool showAccessModifier, PythonDocstringDisplayMode docstringDisplayMode, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result unconditionally.
			if (resolverResult == null)
				throw new ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showAccessModifier = showAccessModifier;
			this.docstringDisplayMode = docstringDisplayMode;
			this.showDeclaringModule = showDeclaringModule;
		}

		/// <summary>
		/// Gets the HTML used to visually represent the content.
		/// </summary>
		/// <returns>The HTML used to visually represent the content.</returns>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override string GetHtmlSnippet()
		{
			// The output has this order: method kind, access label, keyword, declaring type, name,
			// parameters, docstring, module path.
			StringBuilder stringBuilder = new StringBuilder();

			// Append the method kind
			if (this.resolverResult.Function.IsMethod)
			{
				// Class method is tested before static method, so at most one kind label is
				// written. Functions that are not methods get no kind label.
				if (this.resolverResult.Function.IsClassMethod)
					stringBuilder.Append(TextCipher.ReadResourceString(1544));
				else if (this.resolverResult.Function.IsStaticMethod)
					stringBuilder.Append(TextCipher.ReadResourceString(1582));
			}

			// Append the access modifier
			if (this.showAccessModifier)
			{
				var isPublic = ((this.resolverResult.Function != null) && (this.resolverResult.Function.IsPublic));
				AppendEscapedLabel(stringBuilder, isPublic ? TextCipher.ReadResourceString(960) : TextCipher.ReadResourceString(988));
				stringBuilder.Append(" ");
			}

			stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetKeywordForegroundColor(this.GetHighlightingStyles()).ToWebColor() + TextCipher.ReadResourceString(1622));

			// Append the declaring type
			if ((this.resolverResult.Function.DeclaringType != null) && (!string.IsNullOrEmpty(this.resolverResult.Function.DeclaringType.Name)))
			{
				stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetTypeNameForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
				stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Function.DeclaringType.Name));
				stringBuilder.Append(TextCipher.ReadResourceString(1524));
			}

			// Append the name
			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Function.Name));
			stringBuilder.Append("(");

			// With no ParameterIndex this is -1. No non-implicit parameter can then match, because
			// index minus the constructor offset is never below -1 except at the implicit index 0,
			// which is excluded.
			var parameterIndex = (this.ParameterIndex.HasValue ? this.ParameterIndex.Value : -1);
			var optionalDepth = 0;

			// A comma is written before every parameter after the first, even when that parameter
			// is null. This keeps display positions aligned with ParameterIndex.
			for (int index = 0; index < this.resolverResult.Function.Parameters.Count; index++)
			{
				if (index > 0)
					stringBuilder.Append(", ");

				var parameter = this.resolverResult.Function.Parameters[index];
				// A null parameter is skipped after its separator, so it shows as an empty slot
				// such as "a, , c".
				if (parameter == null)
					continue;

				// For a constructor reference the first parameter is the implicit instance. It is
				// drawn in the neutral colour and not counted for ParameterIndex.
				var isConstructor = (this.resolverResult.ReferenceKind == FunctionReferenceKind.Constructor);

				// Open an optional section
				if ((optionalDepth > 0) || parameter.IsOptional)
				{
					optionalDepth++;
					stringBuilder.Append("[");
				}

				// Only index 0 of a constructor is implicit. Ordinary functions and methods show
				// every parameter as a normal one.
				var isImplicit = ((index == 0) && isConstructor);
				// Example: a constructor with (self, x, y) and ParameterIndex 0 bolds x at index
				// 1. A plain function with ParameterIndex 0 bolds index 0.
				var isCurrent = ((!isImplicit) && (parameterIndex == index - (isConstructor ? 1 : 0)));

				// This opening markup and the closing markup written after the name must stay
				// paired on the same isImplicit/isCurrent branch, or the HTML is left unbalanced.
				if (isImplicit)
					stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
				else if (isCurrent)
					stringBuilder.Append(TextCipher.ReadResourceString(1698));

				// Dictionary is tested first, so a parameter gets "**" or "*", never both.
				if (parameter.IsDictionary)
					stringBuilder.Append("**");
				else if (parameter.IsTuple)
					stringBuilder.Append("*");

				if (!string.IsNullOrEmpty(parameter.Name))
					stringBuilder.Append(HtmlContentProvider.Escape(parameter.Name));

				if (isImplicit)
					stringBuilder.Append(TextCipher.ReadResourceString(1708));
				else if (isCurrent)
					stringBuilder.Append(TextCipher.ReadResourceString(1720));
			}

			// Close any optional sections
			while (optionalDepth-- > 0)
				stringBuilder.Append("]");

			stringBuilder.Append(")");
			// The docstring goes after the closing parenthesis, so its line break starts below the
			// full signature.
			this.AppendDocstring(stringBuilder, this.resolverResult.Function.Docstring, this.docstringDisplayMode);

			// Append the DeclaringModule contents
			if (this.showDeclaringModule)
				this.AppendModuleReference(stringBuilder, this.resolverResult.Function.DeclaringModule);
			
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Gets or sets the zero-based index of the parameter that is displayed in bold.
		/// </summary>
		public int? ParameterIndex { get; set; }
	}
}
