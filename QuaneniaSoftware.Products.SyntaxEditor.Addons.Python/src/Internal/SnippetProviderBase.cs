using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows.Media;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Python.Reflection;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;

namespace QuaneniaSoftware.Internal
{
	/// <summary>
	/// Represents a base <see cref="IContentProvider"/> for Python.
	/// </summary>
	internal abstract class SnippetProviderBase : IContentProvider
	{
		/// <summary>
		/// Null means no hint. It is passed through unchanged to the HtmlContentProvider in
		/// GetContent.
		/// </summary>
		private Color? backgroundColorHint = null;
		private IHighlightingStyleRegistry styleRegistry;

		/// <summary>
		/// Initializes a new instance of the class with the <see cref="IHighlightingStyleRegistry"/>
		/// used when generating the HTML snippets.
		/// </summary>
		/// <param name="styleRegistry">An <see cref="IHighlightingStyleRegistry"/> identifying <see cref="HighlightingStyle"/>s to use when generating the HTML snippets.</param>
		protected SnippetProviderBase(IHighlightingStyleRegistry styleRegistry)
		{
			// Stored as given. Every colour lookup in derived classes reads it through
			// GetHighlightingStyles.
			this.styleRegistry = styleRegistry;
		}

		/// <summary>
		/// Appends the docstring HTML snippet to the specified <see cref="StringBuilder"/> using the specified <see cref="PythonDocstringDisplayMode"/>.
		/// </summary>
		/// <param name="stringBuilder">The <see cref="StringBuilder"/> to which to append text.</param>
		/// <param name="docString">The docstring from which to generate HTML.</param>
		/// <param name="docStringDisplayMode">When displaying the description, indicates whether only the first paragraph or all lines are shown.</param>
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.HtmlContentProvider.Escape(System.String)")]
		protected void AppendDocstring(StringBuilder stringBuilder, string docString, PythonDocstringDisplayMode docStringDisplayMode)
		{
			// A null or empty docstring adds nothing at all, not even the leading line break.
			if (string.IsNullOrEmpty(docString))
				return;

			// Normalize line terminators to line feeds
			docString = docString.Trim().Replace("\r\n", "\n").Replace('\r', '\n');

			// This check is needed because a docstring of only whitespace becomes empty after
			// trimming.
			if (!string.IsNullOrEmpty(docString))
			{
				string[] sections = docString.Split('\n');
				if ((sections != null) && (sections.Length > 0))
				{
					// This break separates the docstring from whatever the caller wrote before, so
					// lines inside need no leading break.
					stringBuilder.Append("<br/>");
					stringBuilder.Append("<font color=\"" + HtmlContentProvider.GetCommentForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">");
					for (int index = 0; index < sections.Length; index++)
					{
						var section = sections[index].Trim();

						// In the default mode, only the first paragraph is shown
						if ((docStringDisplayMode == default(PythonDocstringDisplayMode)) && string.IsNullOrEmpty(section))
							break;

						// Breaks go between lines, not before the first line.
						if (index > 0)
							stringBuilder.Append("<br/>");
						// Each line is trimmed and escaped separately, so docstring indentation is
						// dropped.
						stringBuilder.Append(HtmlContentProvider.Escape(section));
					}
					stringBuilder.Append("</font>");
				}
			}
		}

		/// <summary>
		/// Appends the specified <see cref="IModuleReference"/> to the string builder.
		/// </summary>
		/// <param name="stringBuilder">The <see cref="StringBuilder"/> to which to append text.</param>
		/// <param name="moduleReference">The <see cref="IModuleReference"/> to append.</param>
		protected void AppendModuleReference(StringBuilder stringBuilder, IModuleReference moduleReference)
		{
			// A null reference or an empty path adds nothing, so callers can pass DeclaringModule
			// without checking it.
			if ((moduleReference != null) && (!string.IsNullOrEmpty(moduleReference.Path)))
			{
				stringBuilder.Append("<br/><font color=\"" + HtmlContentProvider.GetNeutralForegroundColor(this.GetHighlightingStyles()).ToWebColor() + "\">" + HtmlContentProvider.Escape(moduleReference.Path) + "</font>");
			}
		}

		/// <summary>
		/// Appends an escaped label to the specified <see cref="StringBuilder"/>.
		/// </summary>
		/// <param name="stringBuilder">The <see cref="StringBuilder"/> to which to append.</param>
		/// <param name="label">The label to append.</param>
		protected static void AppendEscapedLabel(StringBuilder stringBuilder, string label)
		{
			// Thrown before the label check, so a null builder fails even when the label is empty.
			if (stringBuilder == null)
				throw new System.ArgumentNullException(nameof(stringBuilder));

			// An empty label writes nothing. Callers still append their own trailing space.
			if (string.IsNullOrEmpty(label))
				return;

			stringBuilder.Append(TextCipher.ReadResourceString(1984));
			stringBuilder.Append(HtmlContentProvider.Escape(label));
			stringBuilder.Append(TextCipher.ReadResourceString(2026));
		}

		/// <summary>
		/// Gets the background color hint.
		/// </summary>
		/// <returns>The background color hint.</returns>
		public Color? GetBackgroundColorHint()
		{
			return this.backgroundColorHint;
		}

		/// <summary>
		/// Sets the background color hint.
		/// </summary>
		/// <param name="value">The background color hint.</param>
		public void SetBackgroundColorHint(Color? value)
		{
			this.backgroundColorHint = value;
		}

		/// <summary>
		/// Gets the content.
		/// </summary>
		/// <returns>The content.</returns>
		public object GetContent()
		{
			// An empty snippet yields null content instead of an empty HTML block.
			var text = this.GetHtmlSnippet();
			if (!string.IsNullOrEmpty(text))
				return new HtmlContentProvider(text) { BackgroundColorHint = this.GetBackgroundColorHint() }.GetContent();

			return null;
		}

		/// <summary>
		/// Gets the HTML representing this content.
		/// </summary>
		/// <returns>An HTML snippet.</returns>
		public abstract string GetHtmlSnippet();

		/// <summary>
		/// Gets the <see cref="IHighlightingStyleRegistry"/> identifying the <see cref="HighlightingStyle"/>s used when generating the HTML snippets.
		/// </summary>
		/// <returns>The <see cref="IHighlightingStyleRegistry"/> identifying the <see cref="HighlightingStyle"/>s used when generating the HTML snippets.</returns>
		public IHighlightingStyleRegistry GetHighlightingStyles()
		{
			return this.styleRegistry;
		}
	}
}
