/*
 * Describes a highlightable language: its id, display name, first-line pattern, ordered rules, CSS
 * class and alias matching.
 */
using System.Collections.Generic;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core
{
    public interface ILanguage
    {
        string Id { get; }
        string FirstLinePattern { get; }
        string Name { get; }
        IList<LanguageRule> Rules { get; }

        string CssClassName { get; }

        bool HasAlias(string lang);
    }
}
