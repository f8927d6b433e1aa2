/*
 * Runs a data import wizard as a document: LoadFile reads the wizard arguments and builds an
 * ordered list of steps, and NextStepCommand completes the active step and acts on the completion
 * arguments it returns. When the source directory needs conversion, the steps are data-type
 * selection, review and duplicate removal; conversion writes into the target directory, which the
 * review step then scans. Otherwise review starts straight away with a scan of the source
 * directory. Conversion, scanning and the final import each run through the task service, marshal
 * results back with DispatcherHelper, and show progress through IsLoading and LoadingText. The
 * final import writes session files, registers them in the database and closes the wizard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.DataConversion.Api;
using MiveLia.Modules.DataImport.Api;
using MiveLia.Modules.DataImport.Helpers;
using MiveLia.Modules.DataImport.ViewModels.DataImportSteps;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Modules.DataImport.ViewModels;

internal class DataImportWizardDocumentViewModel : DocumentBase, IDataImportWizardDocumentViewModel, IFileDocument, ISaveableDocument, IDocument, IDockingItem, INotifyPropertyChanged, IDisposable
{
	private readonly ISystemDialogService _dialogService;

	private readonly ITaskService _taskService;

	private readonly ISolutionExplorerService _solutionExplorerService;

	private readonly IDataConversionService _dataConversionService;

	private readonly IImageDataConversionService _imageDataConversionService;

	private readonly IDocumentService _documentService;

	/// <summary>
	/// Database that receives the imported session paths; when it is null, the import still writes
	/// files but registers nothing.
	/// </summary>
	private IDatabase _database;

	private IDataImportWizardStep _activeStep;

	private string _projectFilePath;

	private string _sourceDirectory;

	private string _targetDirectory;

	private bool _isLoading;

	private string _loadingText;

	/// <summary>
	/// Project type handed to each scan and named in the incompatible-session dialogs.
	/// </summary>
	private DataImportProjectType? _projectType;

	/// <summary>
	/// Excluded sessions from the most recent scan; the final step adds them to the sessions the
	/// user excluded.
	/// </summary>
	private IEnumerable<string> _excludedSessions;

	public new string SaveDescription => "";

	string MiveLia.Modules.SolutionExplorer.Api.IFileDocument.FileName
	{
		get
		{
			return base.FileName;
		}
		set
		{
			base.FileName = value;
		}
	}

	bool MiveLia.Shell.Api.Document.ISaveableDocument.IsReadOnly => base.IsReadOnly;

	/// <summary>
	/// Always reports no unsaved changes and ignores assignments, so the wizard never prompts to
	/// save; SaveAsync and GetSaveActions likewise do nothing.
	/// </summary>
	public new bool IsModified
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public IDataImportWizardStep ActiveStep
	{
		get
		{
			return _activeStep;
		}
		private set
		{
			SetProperty(ref _activeStep, value, "ActiveStep");
		}
	}

	/// <summary>
	/// Steps in wizard order; navigation moves by position in this collection, not by StepIndex.
	/// </summary>
	public ObservableCollection<IDataImportWizardStep> Steps { get; }

	public string LoadingText
	{
		get
		{
			return _loadingText;
		}
		set
		{
			SetProperty(ref _loadingText, value, "LoadingText");
		}
	}

	public bool IsLoading
	{
		get
		{
			return _isLoading;
		}
		set
		{
			SetProperty(ref _isLoading, value, "IsLoading");
		}
	}

	public ICommand NextStepCommand { get; set; }

	public ICommand PreviousStepCommand { get; set; }

	public DataImportWizardDocumentViewModel(ISystemDialogService dialogService, ITaskService taskService, ISolutionExplorerService solutionExplorerService, IDataConversionService dataConversionService, IImageDataConversionService imageDataConversionService, IDocumentService documentService)
	{
		_dialogService = dialogService;
		_taskService = taskService;
		_solutionExplorerService = solutionExplorerService;
		_dataConversionService = dataConversionService;
		_imageDataConversionService = imageDataConversionService;
		_documentService = documentService;
		Steps = new ObservableCollection<IDataImportWizardStep>();
		// Next does not advance directly: it asks the active step to complete, and the switch in
		// CompleteCurrentStep decides what follows.
		NextStepCommand = new DelegateCommand(delegate
		{
			CompleteCurrentStep();
		});
		PreviousStepCommand = new DelegateCommand(ExecutePreviousStep);
	}

	/// <summary>
	/// When conversion is needed, builds three steps numbered 1 to 3, starting with data-type
	/// selection; otherwise the review step is numbered 1 and its scan of the source directory
	/// starts here, before the steps are shown.
	/// </summary>
	private IEnumerable<IDataImportWizardStep> GetInitialSteps(string sourceDirectory, string targetDirectory, DataImportProjectType? projectType)
	{
		if (_dataConversionService.DirectoryNeedsConversion(sourceDirectory))
		{
			return new List<IDataImportWizardStep>
			{
				new SelectDataImportDataTypeStep(_dialogService, 1),
				new DataImportReviewStep(2, _dialogService),
				new RemoveDuplicateSessionsStep(3, _taskService)
			};
		}
		DataImportReviewStep toScan = new DataImportReviewStep(1, _dialogService);
		StartScan(toScan, _sourceDirectory, projectType);
		return new List<IDataImportWizardStep>
		{
			toScan,
			new RemoveDuplicateSessionsStep(2, _taskService)
		};
	}

	private void CompleteCurrentStep()
	{
		try
		{
			switch (ActiveStep)
			{
			case SelectDataImportDataTypeStep selectDataImportDataTypeStep:
			{
				// A result of another type, such as null, leaves the step active and does nothing;
				// the same holds for the other two cases.
				if (!(selectDataImportDataTypeStep.Complete() is SelectDataTypeStepCompletionArgs selectDataTypeArgs))
				{
					break;
				}
				ConvertSourceDirectory(selectDataTypeArgs);
				break;
			}
			case DataImportReviewStep dataImportReviewStep:
			{
				if (!(dataImportReviewStep.Complete() is DataReviewStepCompletionArgs reviewArgs))
				{
					break;
				}
				NextStep(reviewArgs);
				break;
			}
			case RemoveDuplicateSessionsStep removeDuplicateSessionsStep:
			{
				if (!(removeDuplicateSessionsStep.Complete() is RemoveDuplicateSessionsStepCompletionArgs completionArgs))
				{
					break;
				}
				Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory = completionArgs.SessionTrackImportsBySessionDirectory;
				List<ExistingSession> existingSessions = completionArgs.ExistingSessions.ToList();
				// Exclusions chosen in the last step are combined with those the scan excluded, so
				// the import skips both sets.
				IEnumerable<string> excludedSessions = completionArgs.ExcludedSessions.Concat(_excludedSessions);
				List<ProjectTrackImport> projectTracks = completionArgs.IncludedProjectTracks.ToList();
				CompleteImport(projectTracks, sessionTrackImportsBySessionDirectory, existingSessions, excludedSessions);
				break;
			}
			}
		}
		catch (Exception ex)
		{
			// Only errors thrown on this thread reach here; failures inside background tasks are
			// reported by their own callbacks.
			_dialogService.ShowErrorDialog(ex.Message);
		}
	}

	/// <summary>
	/// Moves one position forward and hands the finished step's arguments to the next one; on the
	/// last step, or with no active step, it does nothing.
	/// </summary>
	private void NextStep(StepCompletionArgs previousStepArgs)
	{
		if (ActiveStep != null)
		{
			int nextIndex = Steps.IndexOf(ActiveStep) + 1;
			if (nextIndex < Steps.Count)
			{
				ActiveStep = Steps[nextIndex];
				ActiveStep.Activate(previousStepArgs);
				// The wizard reaches the review step this way only after conversion, so it scans
				// the target directory where the converted data was written.
				if (ActiveStep is DataImportReviewStep toScan)
				{
					StartScan(toScan, _targetDirectory, _projectType);
				}
			}
		}
	}

	/// <summary>
	/// Going back deactivates the current step and reactivates the previous one with no arguments;
	/// no scan or conversion is rerun, and the first step has nowhere to go.
	/// </summary>
	private void ExecutePreviousStep()
	{
		if (ActiveStep == null)
		{
			return;
		}
		int previousIndex = Steps.IndexOf(ActiveStep) - 1;
		if (previousIndex >= 0)
		{
			ActiveStep.Deactivate();
			ActiveStep = Steps[previousIndex];
			ActiveStep.Activate();
		}
	}

	private void OnCompleteImportFailed(ITaskHandle obj)
	{
		IsLoading = false;
		_dialogService.ShowErrorDialog("Error when importing sessions. Reason: " + (obj.Error?.Message ?? "unknown"));
	}

	/// <summary>
	/// Shows the loading overlay, then hands the import to a background task with a fresh copy of
	/// the track list.
	/// </summary>
	private void CompleteImport(List<ProjectTrackImport> projectTracks, Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory, List<ExistingSession> existingSessions, IEnumerable<string> excludedSessions)
	{
		LoadingText = "Generating session files...";
		IsLoading = true;
		// The slow work runs on the task service; the failure callback clears the loading overlay
		// and shows the error.
		_taskService.StartNew(string.Empty, string.Empty, delegate(ITaskHandle taskHandle)
		{
			CompleteImport(taskHandle, projectTracks.ToList(), sessionTrackImportsBySessionDirectory, existingSessions, excludedSessions);
		}, null, OnCompleteImportFailed, true, showInStatusBar: false);
	}

	/// <summary>
	/// Runs inside the task; every access to the UI or the solution explorer goes through
	/// DispatcherHelper.Invoke.
	/// </summary>
	private void CompleteImport(ITaskHandle obj, List<ProjectTrackImport> projectTracks, Dictionary<string, List<SessionTrackImport>> sessionTrackImportsBySessionDirectory, List<ExistingSession> existingSessions, IEnumerable<string> excludedSessions)
	{
		DispatcherHelper.Invoke(delegate
		{
			// The file watcher is paused while session files are written and restarted in the
			// finally block, even when the import throws.
			_solutionExplorerService.StopFileWatcher();
		});
		// The helper reports progress through this static callback, which is cleared again once
		// the import has succeeded.
		SessionImportHelper.ProgressCallback = OnImportProgress;
		HashSet<string> sessionPaths;
		try
		{
			sessionPaths = SessionImportHelper.CompleteImport(projectTracks, sessionTrackImportsBySessionDirectory, existingSessions, null, generateEmptyLabelTrack: false, excludedSessions);
		}
		finally
		{
			DispatcherHelper.Invoke(delegate
			{
				_solutionExplorerService.StartFileWatcher();
			});
		}
		// Session paths are stored relative to the project's folder; for example, project
		// C:\P\a.proj and session C:\P\data\s1 give data\s1.
		string projectDirectory = Path.GetDirectoryName(_projectFilePath);
		DispatcherHelper.Invoke(delegate
		{
			// Brings the project file's open document to the front, if there is one, before the
			// wizard closes itself.
			IFileDocument fileDocument = _documentService.Documents.OfType<IFileDocument>().FirstOrDefault((IFileDocument x) => x.FileName == _projectFilePath);
			if (fileDocument != null)
			{
				fileDocument.IsActive = true;
				_documentService.ActiveDocument = fileDocument;
			}
			_database?.ImportSessions(sessionPaths.Select((string x) => Path.GetRelativePath(projectDirectory, x)).ToHashSet(), _targetDirectory);
			// Removing this document closes the wizard; this happens only after the database
			// import, on the UI thread.
			_documentService.Documents.Remove(this);
			IsLoading = false;
		});
		SessionImportHelper.ProgressCallback = null;
	}

	private void OnImportProgress(string progressMessage)
	{
		// InvokeAsync queues the text update without making the import thread wait for the UI.
		DispatcherHelper.Dispatcher.InvokeAsync(() => LoadingText = "Converting to target directory... \n" + progressMessage);
	}

	public IEnumerable<ISaveAction> GetSaveActions()
	{
		return Enumerable.Empty<ISaveAction>();
	}

	/// <summary>
	/// Reads the first DataImportWizardArgs among args; a missing source or target directory shows
	/// an error and leaves Steps empty, so ActiveStep stays null and both navigation commands do
	/// nothing.
	/// </summary>
	public void LoadFile(string filePath, params object[] args)
	{
		_projectFilePath = filePath;
		DataImportWizardArgs dataImportWizardArgs = (args?.OfType<DataImportWizardArgs>()).FirstOrDefault();
		_sourceDirectory = dataImportWizardArgs?.SourceDirectory;
		_targetDirectory = dataImportWizardArgs?.TargetDirectory;
		_projectType = dataImportWizardArgs?.ProjectType;
		_database = dataImportWizardArgs?.Database;
		base.Description = "Data Import Wizard (" + filePath + ")";
		// The title shows only the file name; for example, C:\P\demo.proj gives "Data Import
		// Wizard (demo)".
		base.Title = "Data Import Wizard (" + Path.GetFileNameWithoutExtension(filePath) + ")";
		if (_sourceDirectory == null)
		{
			_dialogService.ShowErrorDialog("No source directory was supplied. Please start over with the data import and make sure you select a source directory");
		}
		else if (_targetDirectory == null)
		{
			_dialogService.ShowErrorDialog("No target directory was supplied. Please start over with the data import and make sure you select a target directory");
		}
		else
		{
			// The first step is activated with no previous arguments before it becomes ActiveStep.
			Steps.AddRange(GetInitialSteps(_sourceDirectory, _targetDirectory, _projectType));
			IDataImportWizardStep firstStep = Steps.FirstOrDefault();
			firstStep?.Activate();
			ActiveStep = firstStep;
		}
	}

	public Task SaveAsync()
	{
		return Task.CompletedTask;
	}

	/// <summary>
	/// Shows the overlay and scans on a background task; the results are copied into the given
	/// review step.
	/// </summary>
	private void StartScan(DataImportReviewStep dataImportReviewStep, string directoryToScan, DataImportProjectType? projectType = null)
	{
		LoadingText = "Scanning tracks...";
		IsLoading = true;
		_taskService.StartNew(string.Empty, string.Empty, delegate(ITaskHandle taskHandle)
		{
			StartScan(taskHandle, dataImportReviewStep, directoryToScan, projectType);
		}, null, OnScanFailed, true, showInStatusBar: false);
	}

	private void OnScanFailed(ITaskHandle obj)
	{
		DispatcherHelper.Invoke(delegate
		{
			IsLoading = false;
			_dialogService.ShowErrorDialog("Error when scanning directory for tracks. Reason: " + (obj.Error?.Message ?? "unknown"));
		});
	}

	private void StartScan(ITaskHandle obj, DataImportReviewStep dataImportReviewStep, string directoryToScan, DataImportProjectType? projectType = null)
	{
		// The scan runs on the task thread; everything after it touches bound state, so it runs on
		// the UI thread.
		ImportScanResult scanResult = SessionImportHelper.ScanDirectory(directoryToScan, projectType);
		DispatcherHelper.Invoke(delegate
		{
			dataImportReviewStep.ProjectTracks.Clear();
			dataImportReviewStep.ProjectTracks = new ObservableCollection<ProjectTrackImport>(scanResult.ProjectTrackImports);
			// Counts come from named entries in the scan summary, and the total is their sum; for
			// example, 3 existing and 5 new give 8.
			dataImportReviewStep.ExistingSessionsCount = scanResult.Summary.SummaryStatisticByName["Existing Session Files"];
			dataImportReviewStep.NewSessionsCount = scanResult.Summary.SummaryStatisticByName["New Session Files"];
			dataImportReviewStep.TotalNumberOfSessions = dataImportReviewStep.ExistingSessionsCount + dataImportReviewStep.NewSessionsCount;
			dataImportReviewStep.ExcludedSessionsCount = scanResult.Summary.SummaryStatisticByName["Number of Excluded Sessions"];
			dataImportReviewStep.ExistingSessions = scanResult.ExistingSessions;
			dataImportReviewStep.SessionTrackImportsBySessionDirectory = scanResult.SessionTrackImportsBySessionDirectory;
			dataImportReviewStep.ExcludedSessions = scanResult.Summary.ExcludedSessions.ToHashSet();
			_excludedSessions = scanResult.Summary.ExcludedSessions;
			IsLoading = false;
			// Incompatible sessions only raise a warning unless they leave nothing to import; in
			// that case the wizard closes itself after the error.
			if (scanResult.Summary.ProjectIncompatibleSessions.Any())
			{
				if (dataImportReviewStep.TotalNumberOfSessions == 0)
				{
					_dialogService.ShowErrorDialog($"All sessions in the source directory are incompatible with project type {_projectType}. Select a directory with data that is compatible with the project type.");
					_documentService.Documents.Remove(this);
				}
				else
				{
					_dialogService.ShowWarningDialog($"Some sessions in the source directory are incompatible with project type {_projectType} and were automatically excluded from import.");
				}
			}
		});
	}

	/// <summary>
	/// Conversion runs on a background task; failures go to OnConversionFailed, and success
	/// advances to the review step.
	/// </summary>
	private void ConvertSourceDirectory(SelectDataTypeStepCompletionArgs args)
	{
		LoadingText = "Scanning source directory...";
		IsLoading = true;
		_taskService.StartNew(string.Empty, string.Empty, delegate
		{
			StartConversion(args);
		}, null, OnConversionFailed, true, showInStatusBar: false);
	}

	private void OnConversionFailed(ITaskHandle obj)
	{
		DispatcherHelper.Invoke(delegate
		{
			IsLoading = false;
			// NothingToConvertException gets its own hint about the data and the label format; any
			// other error shows its message, or "unknown" when there is none.
			_dialogService.ShowErrorDialog((!(obj.Error is NothingToConvertException)) ? ("Error when converting files from source directory. Reason: " + (obj.Error?.Message ?? "unknown")) : "No data to convert. Make sure the source directory contains data and that you select the correct label format then try again.");
		});
	}

	private void StartConversion(SelectDataTypeStepCompletionArgs args)
	{
		// Only an image annotation format starts a conversion; any other selection just hides the
		// overlay and stays on the selection step.
		if (args.SelectedUseCaseSubCategory?.Value is ImageAnnotationFormat imageAnnotationFormat)
		{
			DispatcherHelper.Invoke(delegate
			{
				LoadingText = "Converting to target directory...";
				// As in the import, the file watcher is paused while converted files are written
				// and restarted in finally.
				_solutionExplorerService.StopFileWatcher();
			});
			try
			{
				_imageDataConversionService.ConvertImageDataset(_sourceDirectory, _targetDirectory, imageAnnotationFormat, OnProgress, args.ClassMap);
			}
			finally
			{
				DispatcherHelper.Invoke(delegate
				{
					_solutionExplorerService.StartFileWatcher();
				});
			}
			// Advancing passes the selection arguments to the review step, whose activation then
			// scans the target directory.
			DispatcherHelper.Invoke(delegate
			{
				IsLoading = false;
				NextStep(args);
			});
		}
		else
		{
			DispatcherHelper.Invoke(delegate
			{
				IsLoading = false;
			});
		}
	}

	/// <summary>
	/// Progress from the image conversion, queued to the UI thread in the same way as
	/// OnImportProgress.
	/// </summary>
	private void OnProgress(string progressMessage)
	{
		DispatcherHelper.Dispatcher.InvokeAsync(() => LoadingText = "Converting to target directory... \n" + progressMessage);
	}
}
