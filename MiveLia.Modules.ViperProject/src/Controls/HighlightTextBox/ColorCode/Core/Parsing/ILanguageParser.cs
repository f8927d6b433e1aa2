/*
 * Defines a contract for parsing source code against a language and passing each text fragment
 * with its scopes to a callback.
 */
using System;
using System.Collections.Generic;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Parsing
{
    public interface ILanguageParser
    {
        void Parse(string sourceCode, ILanguage language, Action<string, IList<Scope>> parseHandler);
    }
}
