/*
 * Collects the settings for a cloud training job in a dialog and starts the job as a background
 * task. OnDialogOpened reads the project, storage, client and job name from the dialog parameters.
 * It logs in when the client is missing or its token is invalid, picks a team, and looks up any
 * earlier job of the project to recover its database blob id. Accepting queues a task that exports
 * and uploads the model definition, uploads the database unless it can be reused, creates the job,
 * saves the job id into the project and offers to open the job. The dialog closes as soon as the
 * task is queued. The selected team follows the cloud service's ActiveTeam through a
 * PropertyChanged subscription that the constructor adds and RaiseRequestClose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;

using MiveLia.Modules.Analytics.Api;
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Events;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;

using Brirotra.Logger;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;

using Drarelix.Natrix.ResourceManager;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using Prism.Navigation.Regions;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
   internal class StartTrainingViewModel : BindableBase, IDialogAware
   {
      private ISystemDialogService _dialogService;
      private IRegionManager _regionManager;
      private readonly IEventReportingService _eventReportingService;
      private ITaskService _taskService;
      /// <summary>
      /// Project that is exported, read for labels, symbols and models, and saved with the new job
      /// id. It is set in OnDialogOpened and must be non-null before the accept task runs.
      /// </summary>
      private ImProject _imProject;
      private IProjectDocumentViewModel _projectViewModel;
      /// <summary>
      /// Storage key whose source path is where the project is saved after the job is created.
      /// </summary>
      private string _projectFileName;

      private string _title;
      private string _jobName;
      private ICloudService _cloudService;
      /// <summary>
      /// Client for uploads and job creation. It comes from the dialog parameters, or from a fresh
      /// login when it has no valid token.
      /// </summary>
      private IClientApi _client;
      private string _basePath;
      private IStorage _storage;
      private ICodeResourceManager _resourceManager;
      public string JobName
      {
         get { return _jobName; }
         set { SetProperty(ref _jobName, value); }
      }

      private string _jobDescription;
      public string JobDescription
      {
         get { return _jobDescription; }
         set { SetProperty(ref _jobDescription, value); }
      }

      private string _workerTags;
      public string WorkerTags
      {
         get { return _workerTags; }
         set { SetProperty(ref _workerTags, value); }
      }

      private string _jobversion;
      public string JobVersion
      {
         get { return _jobversion; }
         set { SetProperty(ref _jobversion, value); }
      }

      private ITeamViewModel _selectedTeam;

      private bool _hasMultipleTeams;
      public bool HasMultipleTeams
      {
         get { return _hasMultipleTeams; }
         set { SetProperty(ref _hasMultipleTeams, value); }
      }

      private bool _isGPUSelected;
      public bool IsGPUSelected
      {
         get { return _isGPUSelected; }
         set { SetProperty(ref _isGPUSelected, value); }
      }

      private bool _generatePreprocessedLabelTracks;
      public bool GeneratePreprocessedLabelTracks
      {
         get { return _generatePreprocessedLabelTracks; }
         set { SetProperty(ref _generatePreprocessedLabelTracks, value); }
      }

      private bool _generateVisualizer;
      public bool GenerateVisualizer
      {
         get { return _generateVisualizer; }
         set { SetProperty(ref _generateVisualizer, value); }
      }

      private bool _reuseData;
      public bool ReuseData
      {
         get { return _reuseData; }
         set { SetProperty(ref _reuseData, value); }
      }

      /// <summary>
      /// The setter copies the team's credits only for a non-null team, so clearing the selection
      /// keeps the last credit count. AcceptDialogCommand re-checks its can-execute state whenever
      /// this property changes.
      /// </summary>
      public ITeamViewModel SelectedTeam
      {
         get { return _selectedTeam; }
         set
         {
            SetProperty(ref _selectedTeam, value);
            if (value != null)
            {
               AvailableCredits = SelectedTeam.CreditsAvailable;
            }
         }
      }

      private int _availableCredits;
      public int AvailableCredits
      {
         get { return _availableCredits; }
         set { SetProperty(ref _availableCredits, value); }
      }

      private bool _isJobReady;
      public bool IsJobReady
      {
         get { return _isJobReady; }
         set
         {
            SetProperty(ref _isJobReady, value);
         }
      }

      /// <summary>
      /// Blob id of the project database on the cloud side. OnDialogOpened fills it from the
      /// project's previous job, and the accept task fills it after an upload. CreateNewJob reads
      /// .Value, which is set by then because the upload branch runs whenever it has no value.
      /// </summary>
      private Guid? _dbBlob;
      public Guid? DbBlob
      {
         get { return _dbBlob; }
         set { SetProperty(ref _dbBlob, value); }
      }

      private bool _isPreprocessedLabelsSupported;
      public bool IsPreprocessedLabelsSupported
      {
         get { return _isPreprocessedLabelsSupported; }
         set
         {
            SetProperty(ref _isPreprocessedLabelsSupported, value);           
         }
      }

      private bool _isVisualizerSupported;
      public bool IsVisualizerSupported
      {
         get { return _isVisualizerSupported; }
         set
         {
            SetProperty(ref _isVisualizerSupported, value);
         }
      }

      public IPreferencesService Preferences { get; }

      /// <summary>
      /// The constructor wires services and commands only. Project data arrives later through
      /// OnDialogOpened, so AcceptDialogCommand stays disabled until a team is selected.
      /// </summary>
      public StartTrainingViewModel(ISystemDialogService dialogService, ITaskService taskService, ICloudService cloudService, IPreferencesService preferencesService, IRegionManager regionManager, IEventReportingService eventReportingService)
      {
         Title = "New Training Job";
         _dialogService = dialogService;
         _taskService = taskService;
         _regionManager = regionManager;
         _eventReportingService = eventReportingService;
         _cloudService = cloudService;
         Preferences = preferencesService;

         IsJobReady = false;

         CancelDialogCommand = new DelegateCommand(OnCancelDialog);
         AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, () => SelectedTeam != null).
            ObservesProperty(() => SelectedTeam);

         // Subscribes only when the cloud service derives from BindableBase; otherwise team
         // changes made elsewhere are not followed.
         if (_cloudService is BindableBase bindableService)
         {
            bindableService.PropertyChanged += OnCloudServicePropertyChanged;
         }
      }

      /// <summary>
      /// Ignores every property except ActiveTeam. With no active team it falls back to the first
      /// available team, which is null when the list is empty; that disables AcceptDialogCommand.
      /// </summary>
      private void OnCloudServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         var service = sender as ICloudService;
         if (service == null || e.PropertyName != nameof(ICloudService.ActiveTeam))
         {
            return;
         }

         HasMultipleTeams = service.AvailableTeams.Count() > 1;
         SelectedTeam = service.ActiveTeam ?? service.AvailableTeams.FirstOrDefault();
      }

      /// <summary>
      /// Does the cloud work inside the background task and blocks on each .Result there. Failures
      /// from the asynchronous calls therefore arrive as AggregateException and are handled by the
      /// first catch.
      /// </summary>
      private async void OnAcceptDialog()
      {
         _taskService.StartNew("Starting Cloud Job", "Initializing job", task =>
         {
            try
            {
               Guid definitionBlobId;
               using (MemoryStream imageDefinitionStream = new MemoryStream())
               {
                  task.Description = "Compressing models";
                  task.Progress = 0;
                  task.IsProgressIndeterminate = true;

                  // Exports the model definition into memory. The stream is rewound afterwards so
                  // the upload reads it from the start and not from the end.
                  _imProject.Export(imageDefinitionStream, _basePath, _storage, _resourceManager);
                  imageDefinitionStream.Position = 0;

                  task.Description = "Uploading models";
                  task.Progress = 0;
                  // The progress callback forwards upload progress and a message to the task. The
                  // blob is stored under the selected team's id.
                  definitionBlobId = _client.UploadBlob("model_def.zip", imageDefinitionStream, true, SelectedTeam.Id, (message, progress) =>
                  {
                     task.Progress = progress;
                     task.Description = "Upload " + message;
                  }, task.CancellationToken).Result;

                  imageDefinitionStream.Dispose();
               }

               // The database is uploaded unless ReuseData is set and a blob id already exists.
               // Example: with ReuseData true and DbBlob recovered from a previous job, this block
               // is skipped. With ReuseData false, a new upload replaces DbBlob.
               if (!ReuseData || !DbBlob.HasValue)
               {
                  // The temp file is opened with DeleteOnClose, so it is removed when the stream
                  // is disposed. The buffer size is 4096 * 16 = 65536 bytes.
                  using (var imageDatabaseStream = new FileStream(Path.GetTempFileName(), FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096 * 16, FileOptions.DeleteOnClose))
                  {
                     task.Description = "Compressing database";
                     task.Progress = 0;
                     task.IsProgressIndeterminate = true;

                     _imProject.Database.ExportZip(imageDatabaseStream, _basePath, _storage, true, task);
                     imageDatabaseStream.Position = 0;

                     task.Description = "Uploading database";
                     task.Progress = 0;

                     DbBlob = _client.UploadBlob("database.zip", imageDatabaseStream, true, SelectedTeam.Id, (message, progress) =>
                     {
                        task.Progress = progress;
                        task.Description = "Upload " + message;
                     }, task.CancellationToken).Result;
                  }
               }

               task.Description = "Starting job";
               task.Progress = 0;
               task.IsProgressIndeterminate = true;
               // Worker labels are chosen by precedence. The default is "yolo" for object
               // detection and "cloud" otherwise. Non-blank WorkerTags override that default.
               // Otherwise a non-empty trimmed training environment is used. Example: WorkerTags
               // "gpu,fast" gives ["gpu", "fast"]. Split does not trim, so "gpu, fast" gives "
               // fast" as the second label.
               string[] labels = new string[] { };
               if (_imProject.ProjectType == ProjectType.ObjectDetection)
               {
                  labels = new string[] { "yolo" };
               }
               else
               {
                  labels = new string[] { "cloud" };
               }
               if (!string.IsNullOrWhiteSpace(WorkerTags))
               {
                  labels = WorkerTags.Split(',');
               }
               else if (!string.IsNullOrEmpty(_imProject.ModelFactory.TrainingEnvironment.Trim()))
               {
                  labels = new[] { _imProject.ModelFactory.TrainingEnvironment.Trim() };
               }

               double weightSum = 100;

               // Symbols are sent in symbol-id order and model names in alphabetical order.
               string[] symbols = _imProject.Database.SymbolMap.OrderBy(x => x.Id).Select(x => x.Symbol).ToArray();
               string[] models = _imProject.Models.Select(x => x.Name).OrderBy(x => x).ToArray();
               // An empty JobVersion falls back to the version from GetImagifierVersion.
               CloudJob job = _client.CreateNewJob(JobName, JobDescription, DbBlob.Value, definitionBlobId, weightSum, symbols, models, SelectedTeam.Id, string.IsNullOrEmpty(JobVersion) ? GetImagifierVersion() : JobVersion, default, labels, IsGPUSelected, GeneratePreprocessedLabelTracks, GenerateVisualizer).Result;
               // Saving runs after the job already exists on the server. A failure here only shows
               // a warning, and the job keeps running.
               try
               {
                  _imProject.Job.Id = job.Id;
                  // AbsolutePath keeps percent-escapes, such as %20 for a space, so the path is
                  // unescaped before it is used as a file path.
                  string path = _storage.GetInfo(_projectFileName).Source.AbsolutePath;
                  _imProject.Save(Uri.UnescapeDataString(path));
                  if (_projectViewModel != null)
                  {
                     _projectViewModel.Job.Id = job.Id;
                  }
               }
               catch (Exception)
               {
                  _dialogService.ShowWarningDialog($"Failed to save Job details locally, \nthus its database will not be reusable by subsequent jobs.\nThis will not effect your project.", MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
               }
               ReportEvent(models, symbols);

               // The answer is awaited through .Result inside the task. Opening the job is
               // marshalled through DispatcherHelper.Invoke.
               if (_dialogService.ShowQuestionDialog("Job " + job.DisplayName + " started\nDo you want to open job?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Open", "_Cancel", "Do this for all items", false, null, "Open job").Result == ButtonResult.OK)
               {
                  DispatcherHelper.Invoke(() =>
                  {
                     _cloudService.OpenJob(_client, job);
                  });
               }
            }
            catch (AggregateException ex)
            {
               // Joins the inner exception messages one per line, using the outer message when
               // there are none. The Internet hint is added if any inner exception is an
               // HttpRequestException or an EndOfStreamException. Example: two inner exceptions,
               // one of them HttpRequestException, give two lines plus the hint.
               string errorMessage = ex.InnerExceptions.Any() ? string.Join("\n", ex.InnerExceptions.Select(x => x.Message)) : ex.Message;

               bool arriveAtNetworkError = false;
               foreach (var innerException in ex.InnerExceptions)
               {
                  if (innerException is HttpRequestException || innerException is EndOfStreamException)
                  {
                     arriveAtNetworkError = true;
                  }
               }
               if (arriveAtNetworkError) errorMessage += "\nAre you connected to the Internet?";
               _dialogService.ShowErrorDialog(errorMessage, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
               _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
            }

         }, null, null, true, true, false);
         // Runs right after the task is queued, so the dialog closes with OK whatever the task's
         // outcome.
         RaiseRequestClose(new DialogResult(ButtonResult.OK));
      }

      /// <summary>
      /// Exceptions from reporting are swallowed, so a reporting failure cannot turn a started job
      /// into an error dialog.
      /// </summary>
      private void ReportEvent(string[] models, string[] symbols)
      {
         try
         {
            _eventReportingService.ReportEvent(new TrainingJobStartedEvent(new TrainingJobStartedEventArgs(models.Length, string.Join(',', symbols), JobName, JobDescription, IsGPUSelected)));
         }
         catch
         {

         }
      }

      private void OnCancelDialog()
      {
         RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
      }

      private IDialogResult _closePending;
      /// <summary>
      /// Removes the PropertyChanged handler before closing so the cloud service no longer calls
      /// into this view model. Both the accept and cancel paths go through here.
      /// </summary>
      public virtual void RaiseRequestClose(IDialogResult dialogResult)
      {
         if (_cloudService is BindableBase bindableService)
         {
            bindableService.PropertyChanged -= OnCloudServicePropertyChanged;
         }
         _closePending = dialogResult;
         RequestClose.Invoke(dialogResult);
      }

      /// <summary>
      /// Returns "1.0.0" when the entry assembly's revision equals 65534 and "1.0.16" for any other
      /// revision.
      /// </summary>
      private string GetImagifierVersion()
      {
         int revision = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Revision;
         return revision != 65534 ? "1.0.16" : "1.0.0";
      }

      // IDialogAware //
      public string Title
      {
         get { return _title; }
         set { SetProperty(ref _title, value); }
      }

      public DelegateCommand CancelDialogCommand { get; set; }
      public DelegateCommand AcceptDialogCommand { get; set; }

      public DialogCloseListener RequestClose { get; }

      public bool CanCloseDialog() => true;

      public void OnDialogClosed()
      {
      }

      /// <summary>
      /// Loads the parameters in sequence. IsJobReady becomes true only at the end, after login,
      /// team choice and the job lookup. The early return on a failed login leaves it false.
      /// </summary>
      public async void OnDialogOpened(IDialogParameters parameters)
      {
         _imProject = parameters.GetValue<ImProject>("Project");
         _basePath = parameters.GetValue<string>("BasePath");
         _storage = parameters.GetValue<IStorage>("Storage");
         _resourceManager = parameters.GetValue<ICodeResourceManager>("CodeResources");
         JobName = parameters.GetValue<string>("Name");
         JobVersion = GetImagifierVersion();
         _client = parameters.GetValue<IClientApi>("Client");
         _projectViewModel = parameters.GetValue<IProjectDocumentViewModel>("ProjectDocumentViewModel");
         var projectFileName = parameters.GetValue<string>("ProjectFileName");
         // A passed project view model takes precedence: its FilePath is used and the
         // "ProjectFileName" parameter is ignored.
         _projectFileName = _projectViewModel == null ? projectFileName : _projectViewModel.FilePath;
         // GPU is preselected when no project view model is passed or the project is object
         // detection.
         IsGPUSelected = _projectViewModel == null || _projectViewModel.ProjectType == ProjectType.ObjectDetection; // For now, default to using the GPU for object detection
         // Preprocessed label tracks and the visualizer are offered only for classification
         // projects.
         IsPreprocessedLabelsSupported = _imProject.ProjectType == ProjectType.Classification;
         IsVisualizerSupported = _imProject.ProjectType == ProjectType.Classification;

         // A null result from Login means no session, so the dialog is cancelled and nothing else
         // is loaded.
         if (_client == null || !_client.HasValidToken)
         {
            _client = _cloudService.Login();
            if (_client == null)
            {
               // Destroy/close the Modal
               OnCancelDialog();
               return;
            }
         }

         // Team selection runs in order: the team matching "SelectedTeamId", else the active team,
         // else the first available team.
         if (parameters.TryGetValue("SelectedTeamId", out Guid teamId))
         {
            SelectedTeam = _cloudService.AvailableTeams.FirstOrDefault(x => x.Id == teamId);
         }

         if (SelectedTeam == null)
         {
            SelectedTeam = _cloudService.ActiveTeam ?? _cloudService.AvailableTeams.FirstOrDefault();
         }

         // Check if we are rerunning the job, and we should not need to first upload the database again.
         if (_imProject.Job.Id != Guid.Empty)
         {
            try
            {
               // If the lookup fails, the error is only logged and DbBlob stays unset, so
               // accepting will upload the database again.
               CloudJob cloudJob = await _client.GetJob(_imProject.Job.Id, default);
               DbBlob = cloudJob.DatabaseBlobId;
            }
            catch (Exception)
            {
               AppLog.WriteError("App", "Cloud Database blob Id Error, it will not able to use previous job data.");
            }
         }

         IsJobReady = true;
      }
   }
}
