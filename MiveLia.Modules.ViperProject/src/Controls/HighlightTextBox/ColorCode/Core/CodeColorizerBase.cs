/*
 * Base for colorizers that hold a parser, which splits source text into scopes, and a style set. A
 * null parser is replaced by one built over the shared compiled-language cache and its lock, and
 * null styles by the default light set. Subclasses render the parsed text and its scopes in Write.
 */
using System.Collections.Generic;
using System.Windows;
using MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Styling;
using MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Parsing;
using MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Compilation;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core;
public abstract class CodeColorizerBase
{
    protected readonly ILanguageParser languageParser;
    public readonly StyleDictionary Styles;

    public CodeColorizerBase(StyleDictionary Styles, ILanguageParser languageParser)
    {
        this.languageParser = languageParser ?? new LanguageParser(new LanguageCompiler(Languages.CompiledLanguages, Languages.CompileLock), Languages.LanguageRepository);
        this.Styles = Styles ?? StyleDictionary.DefaultLight;
    }
    protected abstract void Write(string parsedSourceCode, IList<Scope> scopes);
}
