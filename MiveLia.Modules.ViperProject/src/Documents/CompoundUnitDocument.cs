/*
 * Adapts a compound unit view model to a shell document. The constructor copies the title,
 * read-only flag and file path from the view model, and the property-changed handler keeps them in
 * step afterwards. Saving uses a single save action that sends a save message to the application
 * and completes on the success or failure reply that carries this view model's document id.
 * Closing works from both sides: OnClosed records that the model side already closed, so Dispose
 * runs the view model's close command only when the shell disposes the document first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Brirotra;
using static Drarelix.Viper.Core.Message;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.ViperProject.Documents;

public class CompoundUnitDocument : DocumentBase, IFileDocument, IDocumentWrapper
{
    private readonly CompoundUnitDocumentViewModel _viewModel;
    private readonly ViperApplication _viperApplication;
    /// <summary>
    /// Set by OnClosed, so Dispose does not run the close command a second time for a document the
    /// model side has already closed.
    /// </summary>
    private bool _wasClosedFromModel;

    public CompoundUnitDocument(CompoundUnitDocumentViewModel viewModel, ViperApplication viperApplication)
    {
        _viperApplication = viperApplication;
        _viewModel = viewModel;
        // Both subscriptions are removed again in Unsubscribe during Dispose, so the view model's
        // events stop holding a reference to this document.
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        _viewModel.CloseCommand.CanExecuteChanged += OnCanExecuteChanged;
        Title = _viewModel.DocumentTitle;
        Icon = Images.FromResource("IconsExtra/NetworkParameter_64x.png", "MiveLia.Wpf");
        IsReadOnly = _viewModel.IsReadOnly;
        FileName = _viewModel.FilePath;
    }

    public string SaveDescription => _viewModel.FilePath;

    string IFileDocument.FileName
    {
        get => FileName!;
        set => FileName = value!;
    }

    /// <summary>
    /// Read straight from the view model; the shell cannot mark the document clean or dirty through
    /// the setter, and changes reach it only as the notification raised in
    /// OnViewModelPropertyChanged.
    /// </summary>
    public bool IsModified
    {
        get => _viewModel.IsModified;
        set => throw new NotSupportedException();
    }

    bool ISaveableDocument.IsReadOnly => IsReadOnly;

    /// <summary>
    /// Yields exactly one action per call, with the file path read at enumeration time and
    /// SaveAsync as the work to run.
    /// </summary>
    public IEnumerable<ISaveAction> GetSaveActions()
    {
        yield return new SaveAction(_viewModel.FilePath, null, SaveAsync);
    }

    /// <summary>
    /// Content always arrives through the view model given to the constructor, so loading by path
    /// is rejected.
    /// </summary>
    public void LoadFile(string filePath, params object[] args)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Sends SaveCompoundUnit for this view model's Id; the two filters accept only success and
    /// failure replies with the same DocumentId, so replies for other open documents are ignored,
    /// and the last selector passes a failure reply's exception to the dispatcher.
    /// </summary>
    public Task SaveAsync()
    {
        return _viperApplication.DispatchMessageAsync<OnSaveUnitDocumentSucceeded, OnSaveUnitDocumentFailed>(
            new SaveCompoundUnit(_viewModel.Id),
            message => message.DocumentId == _viewModel.Id,
            message => message.DocumentId == _viewModel.Id,
            message => message.Exception);
    }

    public IDocument Document => this;

    public DocumentViewModel ViewModel => _viewModel;

    public CompoundUnitDocumentViewModel CompoundUnitDocumentViewModel => _viewModel;

    public void OnClosed()
    {
        _wasClosedFromModel = true;
    }

    /// <summary>
    /// The close command runs while the handlers are still attached, and only afterwards are they
    /// removed and the base disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (!_wasClosedFromModel)
                _viewModel.CloseCommand.Execute(null);

            Unsubscribe();
        }

        base.Dispose(disposing);
    }

    private void Unsubscribe()
    {
        _viewModel.CloseCommand.CanExecuteChanged -= OnCanExecuteChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    /// <summary>
    /// Title, IsReadOnly and FileName are stored copies and are reassigned here; IsModified and
    /// SaveDescription are read through from the view model, so only a change notification is
    /// raised for them. A FilePath change affects both FileName and SaveDescription.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_viewModel.DocumentTitle))
        {
            Title = _viewModel.DocumentTitle;
        }
        else if (e.PropertyName == nameof(_viewModel.IsReadOnly))
        {
            IsReadOnly = _viewModel.IsReadOnly;
        }
        else if (e.PropertyName == nameof(_viewModel.IsModified))
        {
            RaisePropertyChanged(nameof(IsModified));
        }
        else if (e.PropertyName == nameof(_viewModel.FilePath))
        {
            FileName = _viewModel.FilePath;
            RaisePropertyChanged(nameof(SaveDescription));
        }
    }

    private static void OnCanExecuteChanged(object? sender, EventArgs e)
    {
    }
}
