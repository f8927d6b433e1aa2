/*
 * Collects the output pane's lines and copies each warning or error from the logger service into
 * them. Error becomes an Error line, and other severities from Warn up become Warning lines,
 * prefixed with the source in brackets; for example, source Import with message failed gives
 * "[Import] failed".
 */
using System.Collections.ObjectModel;
using Brirotra.Logger;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using MiveLia.Shell.ViewModels;
using MiveLia.Wpf.Controls;
using MiveLia.Wpf.Utils;

namespace MiveLia.Shell.Services;

/// <summary>
/// The output pane's messages. Warnings and errors of the application log are written here too.
/// </summary>
internal class OutputWindowService : IOutputWindowService
{
    private readonly IDocumentService _documentService;

    public ObservableCollection<OutputText> Messages { get; } = new();

    public OutputWindowService(IDocumentService documentService, ILoggerService loggerService)
    {
        _documentService = documentService;
        loggerService.Message += (_, e) =>
        {
            if (e.Severity >= Severity.Warn)
                WriteLine($"[{e.Source}] {e.Message}", e.Severity == Severity.Error ? OutputTextDecorationType.Error : OutputTextDecorationType.Warning);
        };
    }

    /// <summary>
    /// Fetched on each use, so the output tool is created and added to Tools the first time any
    /// method needs it.
    /// </summary>
    private OutputToolViewModel Tool => _documentService.GetOrCreateTool<OutputToolViewModel>();

    public void FlashTab()
    {
        Tool.TabFlashMode = TabFlashMode.Blink;
    }

    public void BringTabIntoView()
    {
        Tool.IsOpen = true;
        Tool.IsSelected = true;
    }

    public void Write(OutputText text)
    {
        // Added through DispatcherHelper.Invoke, the same helper the message box uses to reach the
        // UI thread.
        DispatcherHelper.Invoke(() => Messages.Add(text));
    }

    public void WriteLine(string text, OutputTextDecorationType type = OutputTextDecorationType.Info)
    {
        Write(new OutputText(text, type));
    }
}
