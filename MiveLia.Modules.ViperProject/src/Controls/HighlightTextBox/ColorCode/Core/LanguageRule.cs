/*
 * Pairs a regex pattern with a map from capture-group number to scope name; Guard rejects a null
 * or empty pattern or map, and both have private setters.
 */
using System.Collections.Generic;
using MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Common;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core;

public class LanguageRule
{
    public LanguageRule(string regex, IDictionary<int, string> captures)
    {
        Guard.ArgNotNullAndNotEmpty(regex, "regex");
        Guard.EnsureParameterIsNotNullAndNotEmpty(captures, "captures");

        Regex = regex;
        Captures = captures;
    }
    public string Regex { get; private set; }

    public IDictionary<int, string> Captures { get; private set; }
}
