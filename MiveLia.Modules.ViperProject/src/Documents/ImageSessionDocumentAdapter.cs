/*
 * Keeps a shell image-session document in step with a Viper image collection view model. Changes
 * raised by the view model are pushed one way into the document's title and into its own view
 * model: image list, labels, camera settings, file type, folder and name template. The constructor
 * subscribes to both objects. When the document is disposed, the handler closes the Viper view
 * model and then detaches everything and disposes the document's view model. OnClosed must be
 * called when the close started on the view model side, so that disposal does not run CloseCommand
 * again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.Windows.Extensions;
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Menu;
using MiveLia.Track.Entity;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Documents;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

namespace MiveLia.Modules.ViperProject.Documents;
public class ImageSessionDocumentAdapter : IDocumentWrapper
{
	/// <summary>
	/// Set by OnClosed. When true, the disposal handler skips executing CloseCommand because the
	/// view model has already closed.
	/// </summary>
	private bool _wasClosedFromModel;
	private readonly ViperImageCollectionDocumentViewModel _viewModel;
	private readonly IImageSessionDocument _document;

	public MenuManager MenuManager { get; } = new MenuManager();

	public MenuManager ToolBarManager { get; } = new MenuManager();

	public MenuManager StatusBarManager { get; } = new MenuManager();

	public ImageSessionDocumentAdapter(IImageSessionDocument document, ViperImageCollectionDocumentViewModel vm)
	{
		_document = document;
		_viewModel = vm;

		// Nothing is copied at construction. The document only receives values when the view model
		// raises PropertyChanged afterwards.
		_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		_viewModel.CloseCommand.CanExecuteChanged += OnCanExecuteChanged;

		_document.Disposed += OnImageSessionDocumentDisposed;
		_document.PropertyChanged += OnDocumentPropertyChanged;
	}

	public IDocument Document => _document;

	public DocumentViewModel ViewModel => _viewModel;

	public void OnClosed()
	{
		_wasClosedFromModel = true;
	}

	private void Unsubscribe()
	{
		// The document's view model is disposed first. The null-conditional operator skips this
		// when the document has none.
		_document.ViewModel?.Dispose();

		_document.PropertyChanged -= OnDocumentPropertyChanged;
		_document.Disposed -= OnImageSessionDocumentDisposed;

		_viewModel.CloseCommand.CanExecuteChanged -= OnCanExecuteChanged;
		_viewModel.PropertyChanged -= OnViewModelPropertyChanged;
	}

	private void OnImageSessionDocumentDisposed(object? sender, EventArgs e)
	{
		// Closing happens before the handlers are detached, while the adapter is still wired to
		// the view model.
		if (!_wasClosedFromModel) ViewModel.CloseCommand.Execute(null);
		Unsubscribe();
	}

	private void OnDocumentPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
	}

	private void OnCanExecuteChanged(object? sender, EventArgs e)
	{
	}

	private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		switch (e.PropertyName)
		{
			// nameof on the instance member still yields "DocumentTitle", the same string raised
			// by the view model.
			case nameof(_viewModel.DocumentTitle):
				_document.Title = _viewModel.DocumentTitle;
				break;

			case nameof(ViperImageCollectionDocumentViewModel.Images):
				// The selection is cleared before the list is refilled and set again afterwards,
				// so it never names a path outside the new list. With an empty Images list,
				// FirstOrDefault leaves the selection null. The labels are recopied as well.
				_document.ViewModel.SelectedSessionFilePath = null;
				_document.ViewModel.SessionFilePaths.Clear();
				_document.ViewModel.SessionFilePaths.AddRange(_viewModel.Images);
				_document.ViewModel.PredefinedLabels = _viewModel.PredefinedLabels.ToList();
				_document.ViewModel.SelectedSessionFilePath = _viewModel.Images.FirstOrDefault();
				break;

			case nameof(ViperImageCollectionDocumentViewModel.PredefinedLabels):
				_document.ViewModel.PredefinedLabels = _viewModel.PredefinedLabels.ToList();
				break;

			case nameof(ViperImageCollectionDocumentViewModel.SelectedCamera):
				// A null SelectedCamera sets CameraSource to null.
				_document.ViewModel.CameraCaptureViewModel.CameraSource = _viewModel.SelectedCamera?.Id;
				break;

			case nameof(ViperImageCollectionDocumentViewModel.CameraBurstMode):
				_document.ViewModel.CameraCaptureViewModel.BurstMode = _viewModel.CameraBurstMode;
				break;

			case nameof(ViperImageCollectionDocumentViewModel.SelectedCameraSettings):
				// Missing settings give a zero size. For example, a null SelectedCameraSettings
				// produces Size(0, 0), and a 640 by 480 setting produces Size(640, 480).
				_document.ViewModel.CameraCaptureViewModel.Resolution =
					new System.Drawing.Size(_viewModel.SelectedCameraSettings?.Width ?? 0,
						_viewModel.SelectedCameraSettings?.Height ?? 0);
				break;

			case nameof(ViperImageCollectionDocumentViewModel.ImageFileType):
				// The two ImageFileType enums are mapped by hand; any value other than Png or Jpg
				// throws NotImplementedException on this event.
				_document.ViewModel.CameraCaptureViewModel.ImageFileType = _viewModel.ImageFileType switch
				{
					Drarelix.Viper.Model.ImageFileType.Png => MiveLia.Modules.ImageSession.Api.ImageFileType.Png,
					Drarelix.Viper.Model.ImageFileType.Jpg => MiveLia.Modules.ImageSession.Api.ImageFileType.Jpg,
					_ => throw new NotImplementedException()
				};
				break;

			case nameof(ViperImageCollectionDocumentViewModel.ImageFolderPath):
				// A null folder path becomes a FileSystemPath built from an empty string.
				_document.ViewModel.ImageFolderPath = new Brirotra.FileSystemPath(_viewModel.ImageFolderPath ?? string.Empty);
				break;

			case nameof(ViperImageCollectionDocumentViewModel.FileNameTemplate):
				// A null template is stored as an empty string.
				_document.ViewModel.FileNameTemplate = _viewModel.FileNameTemplate ?? string.Empty;
				break;
		}
	}
}
