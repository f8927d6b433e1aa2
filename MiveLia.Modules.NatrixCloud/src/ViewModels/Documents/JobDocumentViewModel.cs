/*
 * Shows one cloud training job as a document and keeps it in sync with the server. Connect stores
 * the client, fetches the job once through Update, then starts a two-second timer that keeps
 * calling Update until the document is disposed. Update copies the job's fields into bindable
 * properties and reconciles the Models collection by name, choosing the winner and the selected
 * model. The touch, select-model and edit commands each send a request and pass the returned job
 * back through Update. Edits to Name or JobDescription set IsModified, which stops polling from
 * overwriting the description until the edits are saved. The download command collects items from
 * a dialog, then writes the chosen blobs to disk in a background task.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Brirotra;
using Brirotra.Io;
using Brirotra.Logger;
using Brirotra.Natrix.Project;
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Dialogs;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using OxyPlot;
using Prism.Commands;
using Prism.Ioc;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Documents;

/// <summary>
/// Implements ISaveableDocument so the shell can offer to save pending name and description edits
/// through UpdateJobNameAndDescription.
/// </summary>
internal class JobDocumentViewModel : DocumentBase, ISaveableDocument
{
    private Guid _jobId;
    private CloudModelViewModel _selectedModel;

    /// <summary>
    /// Assigned only in Connect, and every command and Update call it, so Connect must run before
    /// any command or timer tick.
    /// </summary>
    private IClientApi _client;
    private string _noConnectionError;
    /// <summary>
    /// Created in the constructor but started only at the end of Connect; each tick runs one Update
    /// on the dispatcher.
    /// </summary>
    private DispatcherTimer _updateTimer;
    private CloudJobStatus _status;
    private string _statusMessage;
    private string _jobDescription;
    private double _progress;
    private string _workerNode;
    private string _workerTags;
    /// <summary>
    /// Set by Dispose and read by the tick handler, which then unsubscribes and leaves the timer
    /// stopped.
    /// </summary>
    private bool _closed;
    private DateTime _expiresUtc;
    private TimeSpan _expiresIn;
    private bool _jobDescriptionIsLocked;
    private ITaskService _taskService;
    private ISystemDialogService _dialogService;
    private CloudModelViewModel _winnerModel;
    private string _name;
    private DateTime _createdUtc;
    private double _priority;
    private long _storageSize;
    private string _user;
    private string _teamName;
    /// <summary>
    /// True after Name or JobDescription changes through their setters; while true, Update leaves
    /// the local description alone.
    /// </summary>
    private bool _isModified;
    private int _jobCredits;
    /// <summary>
    /// These three blob ids are refreshed on each successful Update and read by the download task:
    /// the model blob for item 0, the database blob for item 1 and the log blob for item 2.
    /// </summary>
    private Guid _modelBlobId;
    private Guid _databaseBlobId;
    private Guid _jobLogId;
    private string _jobLogs;
    private bool _isTrainAccuracyAvailable;
    private bool _isTestAccuracyAvailable;
    private bool _isBestLossAvailable;

    public Guid JobId
    {
        get => _jobId;
        set => SetProperty(ref _jobId, value);
    }

    public string Name
    {
        get => _name;
        // The setter marks the document modified; Connect writes _name directly so the initial
        // name doesn't count as an edit.
        set => SetProperty(ref _name, value, OnDocumentChanged);
    }

    public string User
    {
        get => _user;
        set => SetProperty(ref _user, value);
    }

    public string TeamName
    {
        get => _teamName;
        set => SetProperty(ref _teamName, value);
    }

    public int JobCredits
    {
        get => _jobCredits;
        set => SetProperty(ref _jobCredits, value);
    }

    public string NoConnectionError
    {
        get => _noConnectionError;
        set => SetProperty(ref _noConnectionError, value);
    }

    public CloudJobStatus Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public string JobDescription
    {
        get => _jobDescription;
        // The setter marks the document modified; Update writes the backing field directly so
        // server refreshes don't.
        set => SetProperty(ref _jobDescription, value, OnDocumentChanged);
    }

    public bool JobDescriptionIsLocked
    {
        get => _jobDescriptionIsLocked;
        // Computed in Update: false only for an admin login or when the client's user name matches
        // the job's owner.
        set => SetProperty(ref _jobDescriptionIsLocked, value);
    }

    public double Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }

    public ObservableCollection<CloudModelViewModel> Models { get; }

    public CloudModelViewModel SelectedModel
    {
        get => _selectedModel;
        set => SetProperty(ref _selectedModel, value);
    }

    public string WorkerNode
    {
        get => _workerNode;
        set => SetProperty(ref _workerNode, value);
    }

    public string WorkerTags
    {
        get => _workerTags;
        set => SetProperty(ref _workerTags, value);
    }

    public DateTime ExpiresUtc
    {
        get => _expiresUtc;
        // ExpiresIn is recomputed on every assignment, even when the value is unchanged, so each
        // poll refreshes the countdown. For example, an expiry of 12:00 UTC assigned at 10:30 UTC
        // gives 1h30m.
        set
        {
            SetProperty(ref _expiresUtc, value);
            // A snapshot taken at assignment time; it doesn't tick down between polls.
            ExpiresIn = value - DateTime.UtcNow;
        }
    }

    public TimeSpan ExpiresIn
    {
        get => _expiresIn;
        set => SetProperty(ref _expiresIn, value);
    }

    public DateTime CreatedUtc
    {
        get => _createdUtc;
        set => SetProperty(ref _createdUtc, value);
    }

    public double Priority
    {
        get => _priority;
        set => SetProperty(ref _priority, value);
    }

    public long StorageSize
    {
        get => _storageSize;
        set => SetProperty(ref _storageSize, value);
    }

    public string JobLogs
    {
        get => _jobLogs;
        set => SetProperty(ref _jobLogs, value);
    }

    public bool IsModified
    {
        get => _isModified;
        set => SetProperty(ref _isModified, value);
    }

    public bool IsTrainAccuracyAvailable
    {
        get => _isTrainAccuracyAvailable;
        set => SetProperty(ref _isTrainAccuracyAvailable, value);
    }

    public bool IsTestAccuracyAvailable
    {
        get => _isTestAccuracyAvailable;
        set => SetProperty(ref _isTestAccuracyAvailable, value);
    }

    public bool IsBestLossAvailable
    {
        get => _isBestLossAvailable;
        set => SetProperty(ref _isBestLossAvailable, value);
    }

    public CloudModelViewModel WinnerModel
    {
        get => _winnerModel;
        // Update assigns this only when the job's selected model name matches a listed model, so
        // otherwise the previous winner stays.
        set => SetProperty(ref _winnerModel, value);
    }

    public IPreferencesService Preferences { get; }

    public ICommand TouchJobCommand { get; }

    public ICommand SetSelectedModelCommand { get; }

    public ICommand ShowEditJobDetailsDialogCommand { get; }

    public ICommand CopyDetailsToClipboardCommand { get; }

    public ICommand ShowDownloadJobDialogCommand { get; }

    public JobDocumentViewModel()
    {
        // Services come from the Prism container, so the parameterless constructor can be used by
        // the document framework.
        _taskService = ContainerLocator.Container.Resolve<ITaskService>();
        _dialogService = ContainerLocator.Container.Resolve<ISystemDialogService>();
        Preferences = ContainerLocator.Container.Resolve<IPreferencesService>();

        Title = "Job";
        Models = new ObservableCollection<CloudModelViewModel>();
        TouchJobCommand = new DelegateCommand(TouchJob);
        SetSelectedModelCommand = new DelegateCommand<CloudModelViewModel>(SetSelectedModel);
        ShowEditJobDetailsDialogCommand = new DelegateCommand(ShowEditJobDetailsDialog);
        CopyDetailsToClipboardCommand = new DelegateCommand(CopyDetailsToClipboard);
        ShowDownloadJobDialogCommand = new DelegateCommand(ShowDownloadJobDialog);

        // Created with a two-second interval; the tick handler stops it while fetching, so the
        // real period is two seconds plus the fetch time.
        _updateTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(2.0)
        };
        _updateTimer.Tick += UpdateTimerOnTick;
    }

    private void CopyDetailsToClipboard()
    {
        // Builds a fixed-width text summary; CreatedUtc uses the default DateTime formatting of
        // the current culture.
        var builder = new StringBuilder();
        builder.AppendLine($"Job Name     : {Name}");
        builder.AppendLine($"Started      : {CreatedUtc}");
        builder.AppendLine($"Credits Used : {JobCredits}");
        builder.AppendLine($"Priority     : {Priority}");
        builder.AppendLine($"Status       : {Status}");
        builder.AppendLine($"Job ID       : {JobId}");
        builder.AppendLine($"Worker Node  : {WorkerNode}");
        builder.AppendLine($"Worker Tags  : {WorkerTags}");
        builder.AppendLine($"User         : {User}");
        builder.AppendLine($"Team         : {TeamName}");

        // Failures from Clipboard.SetText are reported in an error dialog and not propagated.
        try
        {
            Clipboard.SetText(builder.ToString());
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }

    private void ShowEditJobDetailsDialog()
    {
        // The dialog receives the client and this document; when it closes with OK, the current
        // Name and JobDescription are pushed to the server.
        var parameters = new Prism.Dialogs.DialogParameters {{ "Client", _client }, { "Document", this } };
        _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/EditJobDetailsDialog", parameters,
            async result =>
            {
                if (result.Result == Prism.Dialogs.ButtonResult.OK)
                {
                    await UpdateJobNameAndDescription();
                }
            });
    }

    private async void SetSelectedModel(CloudModelViewModel model)
    {
        // Confirmation is asked only when a different winner already exists; otherwise the choice
        // is sent straight away.
        if (WinnerModel != null && model != null && WinnerModel != model)
        {
            var message = $"Change best from {WinnerModel.Name} to {model.Name} ?\n\n";

            // A winner with positive validation accuracy is treated as a classification model and
            // shows accuracy and F1. If not and it has a positive mean square error, regression
            // metrics are shown instead. The parameter count is shown in either case.
            if (WinnerModel.TFValidationAccuracy > 0)
            {
                message += $"Accuracy from {WinnerModel.TFValidationAccuracy:P2} to {model.TFValidationAccuracy:P2}\n" +
                           $"F1 Score from {WinnerModel.TFValidation.F1Score:P2} to {model.TFValidation.F1Score:P2}\n";
            }
            else if (WinnerModel.REValidation.MeanSquareError > 0)
            {
                message += $"RSquare from {WinnerModel.REValidation.RSquared:P2} to {model.REValidation.RSquared:P2}\n" +
                           $"Mean square error from {WinnerModel.REValidation.MeanSquareError:P2} to {model.REValidation.MeanSquareError:P2}\n" +
                           $"Mean absolute error from {WinnerModel.REValidation.MeanAbsoluteError:P2} to {model.REValidation.MeanAbsoluteError:P2}\n" +
                           $"Root mean squared error from {WinnerModel.REValidation.RootMeanSquaredError:P2} to {model.REValidation.RootMeanSquaredError:P2}\n";
            }

            message += $"Parameters from {WinnerModel.NumParameters} to {model.NumParameters}";

            // Any answer other than OK cancels the change.
            if (_dialogService.ShowQuestionDialog(message, MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "Change model").Result != Prism.Dialogs.ButtonResult.OK)
            {
                return;
            }
        }

        try
        {
            // Sends the model's name, parameter count, validation accuracy and F1 score. The job
            // the server returns goes through Update, so WinnerModel changes only once the server
            // reports the new selection.
            var job = await _client.UpdateSelectedModel(JobId, new SelectedCloudModel { Name = model.Name, Parameters = model.NumParameters, ValidationAccuracy = model.TFValidationAccuracy,ValidationF1Score = model.TFValidation.F1Score});
            await Update(job);
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }

    /// <summary>
    /// Asks the server to extend the job's expiry, refreshes from the returned job, then shows the
    /// new expiry in local time.
    /// </summary>
    private async void TouchJob()
    {
        try
        {
            var job = await _client.TouchJob(JobId);
            await Update(job);
            _dialogService.ShowInfoDialog($"Job expiry date postponed to {job.ExpiresUtc.ToLocalTime(): yyyy-MM-dd HH:mm}.", MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }

    private void OnDocumentChanged()
    {
        IsModified = true;
    }

    private async void UpdateTimerOnTick(object sender, EventArgs e)
    {
        // Stopped before awaiting so that no second tick can start an overlapping Update while
        // this one is still fetching.
        _updateTimer.Stop();

        // After Dispose, the next tick detaches the handler and returns without restarting, which
        // ends polling.
        if (_closed)
        {
            _updateTimer.Tick -= UpdateTimerOnTick;
            return;
        }

        await Update();

        // Restarted whether Update succeeded or not; failures only set NoConnectionError.
        _updateTimer.Start();
    }

    private async Task Update(CloudJob job = null)
    {
        try
        {
            // Callers that already hold a fresh job pass it in to avoid a second request; the
            // timer passes nothing and fetches.
            job = job ?? await _client.GetJob(_jobId);

            Status = job.Status;
            StatusMessage = job.StatusMessage;
            WorkerNode = job.WorkerNode;
            ExpiresUtc = job.ExpiresUtc;
            CreatedUtc = job.CreatedUtc;
            Priority = job.Priority;
            StorageSize = job.TotalBlobSize;
            User = job.User;
            TeamName = job.TeamName;
            // Shows the negation of CreditsUsed: a CreditsUsed of -12 displays 12, and one of 12
            // displays -12.
            JobCredits = -job.CreditsUsed;
            JobLogs = job.JobLogs;
            _jobLogId = job.JobLogId;
            _modelBlobId = job.ModelRefBlobId;
            _databaseBlobId = job.DatabaseBlobId;

            // When the job has no tags, the previously shown tags are kept.
            if (job.WorkerTags != null)
            {
                WorkerTags = string.Join(",", job.WorkerTags);
            }

            if (!IsModified)
            {
                // Writes the backing field with the property name, so bindings update without
                // calling OnDocumentChanged. Unsaved local edits are never replaced by the server
                // text.
                SetProperty(ref _jobDescription, job.Description, nameof(JobDescription));
            }
            JobDescriptionIsLocked = !(_client.LoggedInAsAdmin || _client.UserName == job.User);

            // Pairs each view model with its fresh server data. It is applied only after the
            // collection is reconciled and the selection fixed.
            var dictionary = new Dictionary<CloudModelViewModel, CloudModel>();
            
            foreach (var kvp in job.Models)
            {
                // Models are matched by name and a new one is added only when no match exists, so
                // names in Models stay unique and the SingleOrDefault can't find two.
                var model = Models.SingleOrDefault(x => x.Name == kvp.Key);

                if (model == null)
                {
                    model = new CloudModelViewModel(kvp.Key, _client, _taskService, _dialogService);
                    Models.Add(model);
                }

                if (job.SelectedModel?.Name == kvp.Key)
                {
                    WinnerModel = model;
                }

                dictionary.Add(model, kvp.Value);
            }

            // Iterates over a copy because removing from the ObservableCollection during its own
            // enumeration would throw.
            foreach (var model in Models.ToList())
            {
                if (!job.Models.ContainsKey(model.Name))
                {
                    Models.Remove(model);
                }
            }

            // Cleared only after the job's models are read without error, so the loading or
            // failure message goes away only on a successful refresh.
            NoConnectionError = null;

            // Keeps the user's selection while that model still exists. Otherwise it falls back to
            // the first model, or to null when the job has none.
            if (SelectedModel == null || !dictionary.ContainsKey(SelectedModel))
            {
                SelectedModel = Models.FirstOrDefault();
            }

            foreach (var kvp in dictionary)
            {
                // Each model receives its server data together with the job's Symbols.
                kvp.Key.Update(kvp.Value, job.Symbols);
            }

            // Each flag is true when at least one model reports a value, which lets the view show
            // only the metrics some model has.
            IsTrainAccuracyAvailable = Models.Any(x => x.TFTrainAccuracy != 0);
            IsTestAccuracyAvailable = Models.Any(x => x.TFTestAccuracy != 0);
            IsBestLossAvailable = Models.Any(x => x.TrainBestLoss != null);
        }
        catch (Exception e)
        {
            // Any failure, including a null job or client, leaves the last shown values in place
            // and only sets this message.
            NoConnectionError = "Failed to get job.\n" + e.Message;
        }
    }

    /// <summary>
    /// Pushes the local Name and JobDescription to the server. IsModified is cleared before Update
    /// so the refresh applies the server's description. Errors are shown here and leave IsModified
    /// set.
    /// </summary>
    public async Task UpdateJobNameAndDescription()
    {
        try
        {
            var job = await _client.UpdateJobNameAndDescription(JobId, Name, JobDescription);
            IsModified = false;
            await Update(job);
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
        }
    }

    public async Task Connect(IClientApi client, string name, Guid jobId)
    {
        _client = client;
        Title = name;
        // Placeholder text shown until the first Update clears it or replaces it with a failure
        // message.
        NoConnectionError = "Fetching data from Cloud.\nPlease wait...";
        // Assigned to the backing field with a manual change notice so that opening a job doesn't
        // set IsModified.
        _name = name;
        RaisePropertyChanged(nameof(Name));

        JobId = jobId;

        await Update();

        Description = Title;

        // Polling starts only after the first fetch has finished.
        _updateTimer.Start();
    }

    public string SaveDescription => Title;

    /// <summary>
    /// Delegates to UpdateJobNameAndDescription, which shows its own error dialog for failed
    /// requests.
    /// </summary>
    public async Task Save()
    {
        try
        {
            await UpdateJobNameAndDescription();
        }
        catch (Exception e)
        {
            _dialogService.ShowErrorDialog(e.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
            AppLog.Write("Cloud", e, Severity.Error);
        }
    }

    public IEnumerable<ISaveAction> GetSaveActions()
    {
        // The shell gets one save action, which pushes the name and description.
        yield return new SaveAction("Job Description", "Job name or description has changed", UpdateJobNameAndDescription);
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        // The timer isn't stopped here. Setting _closed makes the next tick unsubscribe and leave
        // it stopped.
        if (disposing)
        {
            _closed = true;
        }
        base.Dispose(disposing);
    }
    
    /// <summary>
    /// Explicit implementation that forwards to the base document's read-only state.
    /// </summary>
    bool ISaveableDocument.IsReadOnly => base.IsReadOnly;

    private string GetBrowsedDirectory()
    {
        string newFolder="";
        // The folder dialog runs through DispatcherHelper.Invoke. Its result comes back through
        // the captured local, and callers treat an empty or whitespace result as cancel.
        DispatcherHelper.Invoke(() =>
        {
            newFolder = _dialogService.ShowOpenDirectoryBrowserDialog();
        });

        return newFolder; 
    }
    
    private void ShowDownloadJobDialog()
    {
        // Without a database blob id, for example before the first successful Update, the download
        // dialog isn't opened.
        if (_databaseBlobId == Guid.Empty)
            return;;

        var parameters = new Prism.Dialogs.DialogParameters {{ "JobName", Name }};
        // Starts empty so that a cancelled dialog leaves Count at zero and nothing is downloaded.
        List<DownloadProjectItemViewModel> downloadableItems = new(); 
        // The list is read right after Invoke returns, so chosen items reach the check below only
        // if the dialog callback has run by then.
        DispatcherHelper.Invoke(() =>
        {
            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/DownloadProjectDialog", parameters,
                result =>
                {
                    if (result.Result == Prism.Dialogs.ButtonResult.OK)
                    {
                        downloadableItems = result.Parameters.GetValue<List<DownloadProjectItemViewModel>>("DownloadItemList");
                    }
                }
            );
        });

        if (downloadableItems.Count > 0)
        {
            string targetDirectory = GetBrowsedDirectory();

            if (String.IsNullOrWhiteSpace(targetDirectory))
                return;

            // Files go into a subfolder named after the job. For example, choosing folder Exports
            // for job Run1 gives Exports/Run1_Data.
            targetDirectory = Path.Combine(targetDirectory, Name + "_Data");

            if (Directory.Exists(targetDirectory))
            {
                // Any answer other than Yes aborts before the background task starts.
                if (_dialogService.ShowWarningDialog("You are about to overwrite file in folder " + targetDirectory + ". Do you want to continue?", MessageBoxButton.YesNo, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false).Result != Prism.Dialogs.ButtonResult.Yes)
                    return;
            }
            else
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // The download runs as a background task. Each chosen item's Id picks what is written:
            // 0 the project file from the model archive, 1 the database zip, 2 the job log zip.
            // Other ids are skipped.
            _taskService.StartNew("Downloading " + Name +" files", "Downloading Project File from AI Training Service", task =>
            {
                Directory.CreateDirectory(targetDirectory);

                foreach (DownloadProjectItemViewModel item in downloadableItems)
                {
                    switch (item.Id)
                    {
                        case 0:
                            // Waits on the download with .Result inside the task. Only the first
                            // archive entry named Project.improj is extracted, renamed after the
                            // job; with no such entry, no project file is written.
                            using (var archive = new ZipArchive(_client.DownloadBlob(_modelBlobId, (message, progress) => {} , task.CancellationToken).Result, ZipArchiveMode.Read))
                            {
                                foreach (var entry in archive.Entries)
                                {
                                    if (entry.Name == "Project.improj")
                                    {
                                        using (Stream decompressionStream = entry.Open())
                                        using (var file = new FileStream(Path.Combine(targetDirectory, Name + ".improj"), FileMode.Create, FileAccess.Write))
                                        {
                                            decompressionStream.CopyTo(file);
                                        }
                                        break;
                                    }
                                }
                            }
                            break;
                        case 1:
                            // Only the database download forwards its progress and message to the
                            // task display.
                            using (Stream dbblob = _client.DownloadBlob(_databaseBlobId, (message, progress) => { task.Progress = progress; task.Description = message; }, task.CancellationToken).Result)
                            {
                                using (FileStream dbfile = System.IO.File.OpenWrite(Path.Combine(targetDirectory, Name + "_database.zip")))
                                {
                                    // File.OpenWrite doesn't truncate an existing file. Setting
                                    // the length to zero keeps a shorter download from leaving old
                                    // trailing bytes.
                                    dbfile.SetLength(0);
                                    dbblob.CopyTo(dbfile);
                                }
                            }
                            break;
                        case 2:
                            using (var stream = _client.DownloadBlob(_jobLogId, (message, progress) => {  }, task.CancellationToken).Result)
                            {
                                using (var file = System.IO.File.OpenWrite(Path.Combine(targetDirectory, Name + ".zip")))
                                {
                                    // Same truncation as for the database file, so the log zip
                                    // replaces any earlier copy completely.
                                    file.SetLength(0);
                                    stream.CopyTo(file);
                                }
                            }
                            break;
                    }
                }
            }, failed: task =>
                {
                    // A cancelled download ends quietly without an error dialog.
                    if (task.CancellationToken.IsCancellationRequested)
                        return;

                    _dialogService.ShowErrorDialog($"Task '{task.Title}' failed. {task.Error?.Message}", MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
                }
            );
        }
    }
}
