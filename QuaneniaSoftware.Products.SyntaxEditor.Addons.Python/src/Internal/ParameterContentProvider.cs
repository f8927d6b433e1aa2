using System;
using System.Text;
using QuaneniaSoftware.Products.SyntaxEditor.Addons.Python;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="IParameterResolverResult"/>.
	/// </summary>
	internal class ParameterContentProvider : SnippetProviderBase
	{
		/// <summary>
		/// Fixed at construction; it only controls the label before the name.
		/// </summary>
		private bool showDeclaringModule;
		private IParameterResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> identifying <see cref="HighlightingStyle"/>s to use when generating the HTML snippets.</param>
		/// <param name="resolverResult">The associated <see cref="IParameterResolverResult"/>.</param>
		/// <param name="showDeclaringModule">If <c>true</c> a keyword label will appear before the parameter name in the content HTML, otherwise it is not.</param>
		public ParameterContentProvider(IHighlightingStyleRegistry styleRegistry, IParameterResolverResult resolverResult, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result without checks.
			if (resolverResult == null)
				throw new ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showDeclaringModule = showDeclaringModule;
		}
		public override string GetHtmlSnippet()
		{
			StringBuilder stringBuilder = new StringBuilder();

			// The prefix comes from localized resources. A culture may leave it empty, and then
			// the prefix and its trailing space are both left out.
			var prefix = SR.GetString(SRName.IntelliPromptPopupContentParameterPrefix);
			
			if (!string.IsNullOrEmpty(prefix))
			{
				// The prefix is escaped and drawn in the neutral colour, separate from the label
				// and the name.
				stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
				stringBuilder.Append(HtmlContentProvider.Escape(prefix));
				stringBuilder.Append("</font> ");
			}

			// The space is written only together with the label, so the name never starts with a
			// stray space.
			if (this.showDeclaringModule)
			{
				AppendEscapedLabel(stringBuilder, "<:");
				stringBuilder.Append(" ");
			}

			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Parameter.Name));

			return stringBuilder.ToString();
		}
	}
}
