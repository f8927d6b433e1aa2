/*
 * Builds an HTML snippet that describes a resolved Python field for a quick info display. The
 * constructor stores the resolver result and the display options. GetHtmlSnippet then appends, in
 * order: an optional leading label, the declaring type's name in a bold span coloured from the
 * highlighting styles, the escaped field name, the docstring in the chosen mode, and optionally
 * the declaring module reference.
 */
#define CODE_ANALYSIS

namespace QuaneniaSoftware.Internal
{
  using System;
  using System.Linq;
  using System.Text;
  using QuaneniaSoftware.Text.Languages.Python.Reflection;
  using QuaneniaSoftware.Text.Languages.Python.Resolution;
  using QuaneniaSoftware.Windows.Controls.SyntaxEditor.Highlighting;
  using QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
  using QuaneniaSoftware.Text.Languages.Python;

  // Provides content for quick info content controls
  internal class FieldContentProvider : SnippetProviderBase
  {
    private readonly bool includeDefinition;
    private readonly PythonDocstringDisplayMode docstringDisplayMode;
    private readonly bool includeSourceLocation;
    private readonly IFieldResolverResult result;

    public FieldContentProvider(IHighlightingStyleRegistry highlightingStyleRegistry, IFieldResolverResult result, bool includeDefinition, PythonDocstringDisplayMode docstringDisplayMode, bool includeSourceLocation)
      : base(highlightingStyleRegistry)
    {
      // A null result is rejected here because GetHtmlSnippet dereferences result.Field without
      // checking it again.
      if (result == null)
      {
        throw new ArgumentNullException("result");
      }
      this.result = result;
      this.includeDefinition = includeDefinition;
      this.includeSourceLocation = includeSourceLocation;
      this.docstringDisplayMode = docstringDisplayMode;
    }

    public override string GetHtmlSnippet()
    {
      StringBuilder builder = new StringBuilder();

      if (this.includeDefinition)
      {
        SnippetProviderBase.AppendEscapedLabel(builder, TextCipher.ReadResourceString(1438));
        builder.Append(TextCipher.ReadResourceString(1464));
      }

      // The type prefix is skipped when there is no declaring type, or when its name is null or
      // empty, so only the field name appears.
      if (this.result.Field.DeclaringType != null)
      {
        if (!string.IsNullOrEmpty(this.result.Field.DeclaringType.Name))
        {
          builder.Append(@"<span style=""font-weight: bold; color: " + HtmlContentProvider.GetTypeNameForegroundColor(GetHighlightingStyles()).ToWebColor() + @""">");
          builder.Append(HtmlContentProvider.Escape(this.result.Field.DeclaringType.Name));
          builder.Append(TextCipher.ReadResourceString(1524));
        }
      }

      // The field name is HTML-escaped like the type name, so characters such as < or & cannot
      // break the markup.
      builder.Append(HtmlContentProvider.Escape(this.result.Field.Name));

      AppendDocstring(builder, this.result.Field.Docstring, this.docstringDisplayMode);
      
      if (this.includeSourceLocation)
      {
        AppendModuleReference(builder, this.result.Field.DeclaringModule);
      }

      return builder.ToString();
    }
  };
}
