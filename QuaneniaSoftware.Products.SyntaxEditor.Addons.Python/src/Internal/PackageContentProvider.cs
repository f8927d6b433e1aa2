using System;
using System.Text;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="IPackageResolverResult"/>.
	/// </summary>
	internal class PackageContentProvider : SnippetProviderBase
	{
		/// <summary>
		/// Fixed at construction; it only controls the "package" label.
		/// </summary>
		private bool showDeclaringModule;
		private IPackageResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> used for formatting.</param>
		/// <param name="resolverResult">The associated <see cref="IPackageResolverResult"/>.</param>
		/// <param name="showDeclaringModule">If <c>true</c> the package keyword will appear in the content HTML, otherwise it is not.</param>
		public PackageContentProvider(IHighlightingStyleRegistry styleRegistry, IPackageResolverResult resolverResult, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result without checks.
			if (resolverResult == null)
				throw new ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showDeclaringModule = showDeclaringModule;
		}

		/// <summary>
		/// Gets the HTML representing this content.
		/// </summary>
		/// <returns>An HTML snippet.</returns>
		public override string GetHtmlSnippet()
		{
			StringBuilder stringBuilder = new StringBuilder();

			// This flag only gates the label. The package path below is not gated by it.
			if (this.showDeclaringModule)
			{
				AppendEscapedLabel(stringBuilder, "package");
				stringBuilder.Append(" ");
			}

			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Package.Name));

			// The path line is written whenever the package has a non-empty path, regardless of
			// showDeclaringModule. It is escaped like the name.
			if (!string.IsNullOrEmpty(this.resolverResult.Package.Path))
				stringBuilder.Append("<br/><font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">" + HtmlContentProvider.Escape(this.resolverResult.Package.Path) + "</font>");

			return stringBuilder.ToString();
		}
	}
}
