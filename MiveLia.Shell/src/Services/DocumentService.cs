/*
 * Tracks the open documents by subscribing to each one's PropertyChanged when it enters Documents
 * and unsubscribing when it leaves. A document raising IsActive true becomes ActiveDocument. A
 * document raising IsOpen false is removed, and the removal in turn unsubscribes and disposes it.
 * Tools are created once per type and kept in Tools.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Services;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Shell.Services;

/// <summary>
/// Keeps the open documents and tool windows. A document that becomes active becomes
/// <see cref="ActiveDocument"/>; a document whose IsOpen turns false is removed and disposed.
/// </summary>
internal class DocumentService : BindableBase, IDocumentService
{
    private readonly IContainerProvider _container;
    private IDocument _activeDocument;
    private string _shellStatusMessage;

    public ObservableCollection<IDocument> Documents { get; } = new();

    public ObservableCollection<ITool> Tools { get; } = new();

    public IDocument ActiveDocument
    {
        get => _activeDocument;
        set
        {
            // SetProperty returns false for the same document, so the IsActive change this
            // triggers re-enters through DocumentPropertyChanged without looping.
            if (SetProperty(ref _activeDocument, value) && value != null)
                value.IsActive = true;
        }
    }

    public string ShellStatusMessage
    {
        get => _shellStatusMessage;
        set => SetProperty(ref _shellStatusMessage, value);
    }

    public DocumentService(IContainerProvider container)
    {
        _container = container;
        Documents.CollectionChanged += DocumentsCollectionChanged;
    }

    public T GetOrCreateTool<T>() where T : ITool
    {
        // OfType matches T or a subclass and the first match wins, so each type is resolved from
        // the container only while no matching tool is in Tools.
        var tool = Tools.OfType<T>().FirstOrDefault();
        if (tool == null)
        {
            tool = _container.Resolve<T>();
            Tools.Add(tool);
        }
        return tool;
    }

    private void DocumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (IDocument document in e.OldItems ?? Array.Empty<IDocument>())
        {
            document.PropertyChanged -= DocumentPropertyChanged;
            // By now the document has left the collection, so the last remaining document, or null
            // when none is left, becomes active.
            if (ReferenceEquals(ActiveDocument, document))
                ActiveDocument = Documents.LastOrDefault();
            document.Dispose();
        }

        foreach (IDocument document in e.NewItems ?? Array.Empty<IDocument>())
        {
            // Set before subscribing, so this change of IsOpen is not handled by
            // DocumentPropertyChanged.
            document.IsOpen = true;
            document.PropertyChanged += DocumentPropertyChanged;
        }
    }

    private void DocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var document = (IDocument)sender;
        switch (e.PropertyName)
        {
            case nameof(IDocument.IsActive) when document.IsActive:
                ActiveDocument = document;
                break;
            case nameof(IDocument.IsOpen) when !document.IsOpen:
                Documents.Remove(document);
                break;
        }
    }
}
