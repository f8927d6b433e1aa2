/*
 * Defines a store of languages that can be enumerated, looked up by id and added to.
 */
using System.Collections.Generic;

namespace MiveLia.Modules.ViperProject.Controls.HighlightTextBox.ColorCode.Core.Common
{
    public interface ILanguageRepository
    {
        IEnumerable<ILanguage> All { get; }

        ILanguage FindById(string languageId);
        void Load(ILanguage language);
    }
}
