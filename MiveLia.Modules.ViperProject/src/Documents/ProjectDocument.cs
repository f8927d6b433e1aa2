/*
 * Wraps a project document view model as a shell document that is itself the IDocument. It copies
 * the view model's DocumentTitle into Title at construction and on every later change. Disposing
 * it closes the view model unless OnClosed has already recorded a close from the model side, then
 * detaches both handlers before base disposal.
 */
using System;
using System.ComponentModel;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;

namespace MiveLia.Modules.ViperProject.Documents;

public class ProjectDocument : DocumentBase, IDocumentWrapper
{
	private readonly ProjectDocumentViewModel _viewModel;
	/// <summary>
	/// Set by OnClosed so that Dispose does not execute CloseCommand a second time.
	/// </summary>
	private bool _wasClosedFromModel;

	public ProjectDocument(ProjectDocumentViewModel viewModel)
	{
		_viewModel = viewModel;

		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		_viewModel.CloseCommand.CanExecuteChanged += OnCanExecuteChanged;

		Title = _viewModel.DocumentTitle;
	}

	public IDocument Document => this;

	public DocumentViewModel ViewModel => _viewModel;

	public void OnClosed()
	{
		_wasClosedFromModel = true;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// This runs only for explicit disposal; a finalizer call goes straight to the base.
			// The close runs before the handlers are detached.
			if (!_wasClosedFromModel) _viewModel.CloseCommand.Execute(null);
			Unsubscribe();
		}

		base.Dispose(disposing);
	}

	private void Unsubscribe()
	{
		_viewModel.CloseCommand.CanExecuteChanged -= OnCanExecuteChanged;
		_viewModel.PropertyChanged -= OnViewModelPropertyChanged;
	}

	private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(_viewModel.DocumentTitle)) Title = _viewModel.DocumentTitle;
	}
	private static void OnCanExecuteChanged(object? sender, EventArgs e)
	{
	}
}
