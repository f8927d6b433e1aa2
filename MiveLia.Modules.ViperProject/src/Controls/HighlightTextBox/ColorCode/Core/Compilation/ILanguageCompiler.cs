/*
 * Defines a contract for turning an ILanguage definition into a CompiledLanguage.
 */
namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Compilation
{
    public interface ILanguageCompiler
    {
        CompiledLanguage Compile(ILanguage language);
    }
}
