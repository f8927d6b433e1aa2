/*
 * Edits a QuantizationConfig passed in by the dialog host. OnDialogOpened copies its fields into
 * bindable properties, the user changes them, and accepting writes every field back onto that same
 * object before closing with OK. Cancelling closes without touching the config, so the caller sees
 * changes only on OK. Two browse commands open system pickers rooted at the workspace folder named
 * by the StoragePath parameter, reject anything outside the open workspace, and store the pick as
 * a path relative to that folder. OnDialogOpened must run before either browse or accept, because
 * both use the storage and config it reads.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Brirotra.Io;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixEdge.ViewModels.Dialogs
{
	internal class QuantizationOptionsDialogViewModel : BindableBase, IDialogAware
	{
		private bool _IntegerOnly;
		private QuantizationRepresentativeDataSetType _RepresentativeData;
		private string _RecursiveDirectory;
		private string _RecursiveDirectoryFileFilter;
		private bool _FilesHaveHeader;
		private bool _FilesHaveTimeColumn;
		private string _ProjectFile;
		private QuantizationType _type;
		/// <summary>
		/// The caller's config object, which is edited in place rather than returned in the dialog
		/// result.
		/// </summary>
		private QuantizationConfig _model;
		private IStorage _storage;
		private string _basePath;
		private ISystemDialogService _dialogService;
		private double _maxAbsoluteError;
		private double _maxMeanError;
		private double _maxArgmaxError;
		private bool _maxAbsoluteErrorEnabled;
		private bool _maxMeanErrorEnabled;
		private bool _maxArgmaxErrorEnabled;
		/// <summary>
		/// Storage path of the folder that the browse dialogs open in and that chosen paths are
		/// made relative to.
		/// </summary>
		private string _storagePath;

		public string Title => "Quantization Options";

		public DelegateCommand CancelDialogCommand { get; set; }
		public DelegateCommand AcceptDialogCommand { get; set; }
		public DialogCloseListener RequestClose { get; }

		public QuantizationType Type
		{
			get => _type;
			set => SetProperty(ref _type, value);
		}

		public bool IntegerOnly
		{
			get => _IntegerOnly;
			set => SetProperty(ref _IntegerOnly, value);
		}

		public QuantizationRepresentativeDataSetType RepresentativeData
		{
			get => _RepresentativeData;
			set => SetProperty(ref _RepresentativeData, value);
		}

		public string RecursiveDirectory
		{
			get => _RecursiveDirectory;
			set => SetProperty(ref _RecursiveDirectory, value);
		}
		public ICommand BrowseRecursiveDirectoryCommand { get; }

		public string RecursiveDirectoryFileFilter
		{
			get => _RecursiveDirectoryFileFilter;
			set => SetProperty(ref _RecursiveDirectoryFileFilter, value);
		}
		public bool FilesHaveHeader
		{
			get => _FilesHaveHeader;
			set => SetProperty(ref _FilesHaveHeader, value);
		}

		public bool FilesHaveTimeColumn
		{
			get => _FilesHaveTimeColumn;
			set => SetProperty(ref _FilesHaveTimeColumn, value);
		}

		public string ProjectFile
		{
			get => _ProjectFile;
			set => SetProperty(ref _ProjectFile, value);
		}
		public ICommand BrowseProjectFileCommand { get; }
		public double QuantizedMaxAbsoluteError
		{
			get => _maxAbsoluteError;
			set => SetProperty(ref _maxAbsoluteError, value);
		}
		public bool QuantizedMaxAbsoluteErrorEnabled
		{
			get => _maxAbsoluteErrorEnabled;
			set => SetProperty(ref _maxAbsoluteErrorEnabled, value);
		}
		public double QuantizedMaxMeanError
		{
			get => _maxMeanError;
			set => SetProperty(ref _maxMeanError, value);
		}
		public bool QuantizedMaxMeanErrorEnabled
		{
			get => _maxMeanErrorEnabled;
			set => SetProperty(ref _maxMeanErrorEnabled, value);
		}
		public double QuantizedMaxArgmaxError
		{
			get => _maxArgmaxError;
			set => SetProperty(ref _maxArgmaxError, value);
		}
		public bool QuantizedMaxArgmaxErrorEnabled
		{
			get => _maxArgmaxErrorEnabled;
			set => SetProperty(ref _maxArgmaxErrorEnabled, value);
		}

		public IPreferencesService Preferences { get; }
		public QuantizationOptionsDialogViewModel(ISystemDialogService dialogService, IPreferencesService preferencesService)
		{
			this._dialogService = dialogService;
			Preferences = preferencesService;
			CancelDialogCommand = new DelegateCommand(OnCancelDialog);
			AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
			BrowseRecursiveDirectoryCommand = new DelegateCommand(BrowseRecursiveDirectory);
			BrowseProjectFileCommand = new DelegateCommand(BrowseProjectFile);
		}

		/// <summary>
		/// When the picker is cancelled or the choice is rejected, BrowseDirectory returns null,
		/// and the previous directory is kept.
		/// </summary>
		private void BrowseRecursiveDirectory()
		{
			var item = BrowseDirectory();
			if (item is not null)
			{
				RecursiveDirectory = item;
			}
		}	

		private void BrowseProjectFile()
		{
			// The first filter entry limits the picker to project files with either extension, and
			// the second allows any file.
			var item = BrowseFile("Brirotra Project (*.improj *.imdb)|*.improj;*.imdb|All Files (*.*)|*.*");
			if (item is not null)
			{
				ProjectFile = item;
			}
		}

		private void OnAcceptDialog()
		{
			_model.Type = Type;
			_model.IntegerOnly = IntegerOnly;
			_model.RepresentativeData = RepresentativeData;
			_model.RecursiveDirectory = RecursiveDirectory;
			_model.RecursiveDirectoryFileFilter = RecursiveDirectoryFileFilter;
			_model.FilesHaveHeader = FilesHaveHeader;
			_model.FilesHaveTimeColumn = FilesHaveTimeColumn;
			_model.ProjectFile = ProjectFile;
			// This is always set to true on accept, whatever the config held before, and no
			// property lets the user change it.
			_model.MulOptimizationEnabled = true;
			_model.QuantizedMaxAbsoluteError = QuantizedMaxAbsoluteError;
			_model.QuantizedMaxAbsoluteErrorEnabled = QuantizedMaxAbsoluteErrorEnabled;
			_model.QuantizedMaxMeanError = QuantizedMaxMeanError;
			_model.QuantizedMaxMeanErrorEnabled = QuantizedMaxMeanErrorEnabled;
			_model.QuantizedMaxArgmaxError = QuantizedMaxArgmaxError;
			_model.QuantizedMaxArgmaxErrorEnabled = QuantizedMaxArgmaxErrorEnabled;
			// The dialog closes with OK only after all fields are copied, so the host reads a
			// complete config.
			RaiseRequestClose(new DialogResult(ButtonResult.OK));
		}

		private void OnCancelDialog()
		{
			// Cancel writes nothing back, and the edits made in the dialog are discarded with the
			// view model.
			RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
		}

		public virtual void RaiseRequestClose(IDialogResult dialogResult)
		{
			RequestClose.Invoke(dialogResult);
		}

		public bool CanCloseDialog()
		{
			return true;
		}

		public void OnDialogClosed()
		{
		}

		public void OnDialogOpened(IDialogParameters parameters)
		{
			// The parameter keys must match the ones the host uses. _model is dereferenced right
			// below, so a Model must be supplied.
			_storage = parameters.GetValue<IStorage>("Storage");
			_basePath = parameters.GetValue<string>("BaseDir");
			_model = parameters.GetValue<QuantizationConfig>("Model");
			_storagePath = parameters.GetValue<string>("StoragePath");

			Type = _model.Type;
			IntegerOnly = _model.IntegerOnly;
			RepresentativeData = _model.RepresentativeData;
			RecursiveDirectory = _model.RecursiveDirectory;
			RecursiveDirectoryFileFilter = _model.RecursiveDirectoryFileFilter;
			FilesHaveHeader = _model.FilesHaveHeader;
			FilesHaveTimeColumn = _model.FilesHaveTimeColumn;
			ProjectFile = _model.ProjectFile;

			// A blank filter from the config becomes "*.csv" so the directory search has a
			// pattern. This default reaches the config only if the user accepts.
			if (string.IsNullOrWhiteSpace(RecursiveDirectoryFileFilter))
			{
				RecursiveDirectoryFileFilter = "*.csv";
			}

			QuantizedMaxAbsoluteError = _model.QuantizedMaxAbsoluteError;
			QuantizedMaxAbsoluteErrorEnabled = _model.QuantizedMaxAbsoluteErrorEnabled;
			QuantizedMaxMeanError = _model.QuantizedMaxMeanError;
			QuantizedMaxMeanErrorEnabled = _model.QuantizedMaxMeanErrorEnabled;
			QuantizedMaxArgmaxError = _model.QuantizedMaxArgmaxError;
			QuantizedMaxArgmaxErrorEnabled = _model.QuantizedMaxArgmaxErrorEnabled;
		}

		private string BrowseFile(string filter)
		{
			// Resolves the workspace folder to its file-system path so the picker opens there. If
			// the item is not a FileStorageItem, curPath is null and the picker gets null.
			var curPath = (_storage.GetInfo(_storagePath) as FileStorageItem)?.FileSystemPath;
			var result = _dialogService.ShowOpenFileBrowserDialog(filter, curPath);
			if (result is null)
				return null;
			// A null lookup is treated as a file outside the open workspace: an error is shown and
			// null is returned, so the caller keeps its old value.
			var storageItem = _storage.GetInfoLocal(result);
			if (storageItem is null)
			{
				_dialogService.ShowErrorDialog("You can only add files from within the open workspace!");
				return null;
			}
			// Appending "/" makes curPath end in a separator before the picked file-system path is
			// made relative to it.
			return PathEx.MakeRelativePath(curPath + "/", result);
		}

		private string BrowseDirectory()
		{
			var curPath = (_storage.GetInfo(_storagePath) as FileStorageItem)?.FileSystemPath;
			var result = _dialogService.ShowOpenDirectoryBrowserDialog(curPath, null);
			if (result is null)
				return null;
			var storageItem = _storage.GetInfoLocal(result);
			if (storageItem is null)
			{
				_dialogService.ShowErrorDialog("You can only add folders from within the open workspace!");
				return null;
			}
			// Unlike BrowseFile, the relative path here is built from workspace storage paths
			// (_storagePath and the item's Path), not from file-system paths.
			return PathEx.GetRelativePath(_storagePath, storageItem.Path);
		}
	}

}
