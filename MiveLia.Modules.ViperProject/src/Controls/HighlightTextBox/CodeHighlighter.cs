using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ColorCode;
using ColorCode.Parsing;
using ColorCode.Styling;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox;

/// <summary>
/// Colours source code with ColorCode's parser and styles and returns it as a paragraph of runs.
/// </summary>
public class CodeHighlighter : CodeColorizerBase
{
    private Paragraph _paragraph;

    public CodeHighlighter(StyleDictionary styles, ILanguageParser languageParser)
        : base(styles, languageParser)
    {
    }

    /// <summary>
    /// One run per stretch of text with the same scope; text outside any scope is left plain.
    /// </summary>
    public Paragraph Format(string sourceCode, ILanguage language)
    {
        _paragraph = new Paragraph();
        languageParser.Parse(sourceCode, language, Write);
        return _paragraph;
    }

    protected override void Write(string parsedSourceCode, IList<Scope> scopes)
    {
        // The innermost scope wins, since children are marked after their parents.
        var scopeNames = new string[parsedSourceCode.Length];
        MarkScopes(scopes, scopeNames);

        var start = 0;
        for (var i = 1; i <= parsedSourceCode.Length; i++)
        {
            if (i == parsedSourceCode.Length || scopeNames[i] != scopeNames[start])
            {
                _paragraph.Inlines.Add(CreateRun(parsedSourceCode.Substring(start, i - start), scopeNames[start]));
                start = i;
            }
        }
    }

    private static void MarkScopes(IList<Scope> scopes, string[] scopeNames)
    {
        foreach (var scope in scopes)
        {
            for (var i = scope.Index; i < scope.Index + scope.Length && i < scopeNames.Length; i++)
            {
                scopeNames[i] = scope.Name;
            }

            MarkScopes(scope.Children, scopeNames);
        }
    }

    private Run CreateRun(string text, string scopeName)
    {
        var run = new Run(text);
        if (scopeName != null && Styles.Contains(scopeName))
        {
            var style = Styles[scopeName];
            if (!string.IsNullOrEmpty(style.Foreground))
            {
                run.Foreground = (Brush)new BrushConverter().ConvertFromString(style.Foreground);
            }

            if (style.Bold)
            {
                run.FontWeight = FontWeights.Bold;
            }

            if (style.Italic)
            {
                run.FontStyle = FontStyles.Italic;
            }
        }

        return run;
    }
}
