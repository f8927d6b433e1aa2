using System.Text;
using QuaneniaSoftware.Text.Languages.Python.Resolution;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Provides a content provider for HTML used on a <see cref="IModuleResolverResult"/>.
	/// </summary>
	internal class ModuleContentProvider : SnippetProviderBase
	{
		/// <summary>
		/// Both flags are fixed at construction.
		/// </summary>
		private bool showImportAs;
		private bool showDeclaringModule;
		private IModuleResolverResult resolverResult;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> identifying <see cref="HighlightingStyle"/>s to use when generating the HTML snippets.</param>
		/// <param name="resolverResult">The associated <see cref="IModuleResolverResult"/>.</param>
		/// <param name="showImportAs">If <c>true</c> a "from" keyword is prepended to the displayed module name, otherwise it is not.</param>
		/// <param name="showDeclaringModule">If <c>true</c> the path of the module will appear in the content HTML, otherwise it is not.</param>
		public ModuleContentProvider(IHighlightingStyleRegistry styleRegistry, IModuleResolverResult resolverResult, bool showImportAs, bool showDeclaringModule)
			: base(styleRegistry)
		{
			// Rejected here because GetHtmlSnippet dereferences the result without checks.
			if (resolverResult == null)
				throw new System.ArgumentNullException(nameof(resolverResult));

			this.resolverResult = resolverResult;
			this.showImportAs = showImportAs;
			this.showDeclaringModule = showDeclaringModule;
		}
		/// <summary>
		/// Renders an optional "from" label, the escaped module name and, if enabled, the module
		/// path on its own line.
		/// </summary>
		public override string GetHtmlSnippet()
		{
			StringBuilder stringBuilder = new StringBuilder();

			// The trailing space is written only together with the label, so a hidden label leaves
			// no leading space.
			if (this.showImportAs)
			{
				AppendEscapedLabel(stringBuilder, "from");
				stringBuilder.Append(" ");
			}

			// The name is escaped because module names are written into HTML markup.
			stringBuilder.Append(HtmlContentProvider.Escape(this.resolverResult.Module.Name));

			// Append the DeclaringModule contents
			if (this.showDeclaringModule)
				this.AppendModuleReference(stringBuilder, this.resolverResult.Module);
			
			return stringBuilder.ToString();
		}
	}
}
