/*
 * Declares an output window contract: an observable message collection, calls that write text, and
 * calls that flash its tab or bring it into view.
 */
using MiveLia.Wpf.Controls;
using System.Collections.ObjectModel;

namespace MiveLia.Shell.Api.Services;

public interface IOutputWindowService
{
    ObservableCollection<OutputText> Messages { get; }
    void FlashTab();
    void BringTabIntoView();
    void Write(OutputText text);
    void WriteLine(string text, OutputTextDecorationType type = OutputTextDecorationType.Info);
}
