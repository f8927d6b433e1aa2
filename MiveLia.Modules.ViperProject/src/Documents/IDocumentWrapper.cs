/*
 * Pairs a shell document with its view model and a hook that runs when the document closes.
 */
using MiveLia.Shell.Api.Document;
using MiveLia.Viper.ViewModels.Documents;

namespace MiveLia.Modules.ViperProject.Documents;

public interface IDocumentWrapper
{
    IDocument Document { get; }

    DocumentViewModel ViewModel { get; }

    void OnClosed();
}
