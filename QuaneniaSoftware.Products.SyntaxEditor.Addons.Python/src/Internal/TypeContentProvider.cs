using System;
using System.Text;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="ITypeResolverResult"/>.
	/// </summary>
	internal class TypeContentProvider : SnippetProviderBase
	{
		/// <summary>
		/// Options are fixed at construction.
		/// </summary>
		private PythonDocstringDisplayMode docstringDisplayMode;
		private bool showDeclaringModule;
		private bool showKeywordType;
		private ITypeResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> identifying <see cref="HighlightingStyle"/>s to use when generating the HTML snippets.</param>
		/// <param name="resolverResult">The associated <see cref="ITypeResolverResult"/>.</param>
		/// <param name="showKeywordType">If <c>true</c> the access modifier of the type will appear in the content HTML, otherwise it is not.</param>
		/// <param name="docstringDisplayMode">When displaying the description of the type, indicates how to handle any pydoc tags.</param>
		/// <param name="showDeclaringModule">If <c>true</c> the module in which the type is declared will appear in the content HTML, otherwise it is not.</param>
		public TypeContentProvider(IHighlightingStyleRegistry styleRegistry, ITypeResolverResult resolverResult, bool showKeywordType, PythonDocstringDisplayMode docstringDisplayMode, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result without checks.
			if (resolverResult == null)
				throw new ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showKeywordType = showKeywordType;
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

			// Append the access modifier
			if (this.showKeywordType)
			{
				// A null Type counts as non-public for the label.
				var isPublic = ((this.resolverResult.Type != null) && (this.resolverResult.Type.IsPublic));
				AppendEscapedLabel(stringBuilder, isPublic ? TextCipher.ReadResourceString(906) : TextCipher.ReadResourceString(932));
				stringBuilder.Append(" ");
			}

			// The "class" keyword is always written; only the access label is optional.
			stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetKeywordForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">class</font> ");

			// Append the name
			stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetTypeNameForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
			// The name is escaped inside the type-name colour, which the next line closes.
			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Type.Name));
			stringBuilder.Append("</font>");

			// Append the description
			this.AppendDocstring(stringBuilder, this.resolverResult.Type.Docstring, this.docstringDisplayMode);

			// Append the DeclaringModule contents
			if (this.showDeclaringModule)
				this.AppendModuleReference(stringBuilder, this.resolverResult.Type.DeclaringModule);

			return stringBuilder.ToString();
		}
	}
}
