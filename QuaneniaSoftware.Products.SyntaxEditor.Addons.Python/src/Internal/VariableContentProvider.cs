using System;
using System.Text;
using QuaneniaSoftware.Products.SyntaxEditor.Addons.Python;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="IVariableResolverResult"/>.
	/// </summary>
	internal class VariableContentProvider : SnippetProviderBase
	{
		/// <summary>
		/// Options are fixed at construction. showKeywordType holds the constructor's
		/// showKeywordVariable argument.
		/// </summary>
		private PythonDocstringDisplayMode docstringDisplayMode;
		private bool showDeclaringModule;
		private bool showKeywordType;
		private IVariableResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> identifying <see cref="HighlightingStyle"/>s to use when generating the HTML snippets.</param>
		/// <param name="resolverResult">The associated <see cref="IVariableResolverResult"/>.</param>
		/// <param name="showKeywordVariable">If <c>true</c> the keyword "var" or "const", whichever applies, will appear in the content HTML, otherwise it is not.</param>
		/// <param name="docstringDisplayMode">When displaying the description of the variable, indicates how to handle any pydoc tags.</param>
		/// <param name="showDeclaringModule">If <c>true</c> the module in which the variable is declared will appear in the content HTML, otherwise it is not.</param>
		public VariableContentProvider(IHighlightingStyleRegistry styleRegistry, IVariableResolverResult resolverResult, bool showKeywordVariable, PythonDocstringDisplayMode docstringDisplayMode, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result without checks.
			if (resolverResult == null)
				throw new ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showKeywordType = showKeywordVariable;
			this.docstringDisplayMode = docstringDisplayMode;
			this.showDeclaringModule = showDeclaringModule;
		}
		/// <summary>
		/// Gets the HTML representing this content.
		/// </summary>
		/// <returns>An HTML snippet.</returns>
		public override string GetHtmlSnippet()
		{
			StringBuilder stringBuilder = new StringBuilder();

			// IsConstant chooses between the constant and variable resource prefixes. An empty
			// resource leaves the prefix out.
			var prefix = (this.resolverResult.Variable.IsConstant ? SR.GetString(SRName.IntelliPromptPopupContentConstantPrefix) : SR.GetString(SRName.IntelliPromptPopupContentVariablePrefix));

			if (!string.IsNullOrEmpty(prefix))
			{
				stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
				stringBuilder.Append(HtmlContentProvider.Escape(prefix));
				// The closing tag carries the separating space, so nothing extra is needed when
				// the prefix is absent.
				stringBuilder.Append("</font> ");
			}

			// Append the variable or constant keyword
			if (this.showKeywordType)
			{
				// The same IsConstant test picks "const" or "var", keeping the label consistent
				// with the prefix.
				AppendEscapedLabel(stringBuilder, this.resolverResult.Variable.IsConstant ? "const" : "var");
				stringBuilder.Append(" ");
			}

			// Append the name
			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Variable.Name));

			// Append the description
			this.AppendDocstring(stringBuilder, this.resolverResult.Variable.Docstring, this.docstringDisplayMode);

			// Append the DeclaringModule contents
			if (this.showDeclaringModule)
				this.AppendModuleReference(stringBuilder, this.resolverResult.Variable.DeclaringModule);
			
			return stringBuilder.ToString();
		}
	}
}
