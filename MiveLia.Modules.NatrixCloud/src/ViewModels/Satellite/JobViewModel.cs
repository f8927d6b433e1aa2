/*
 * Wraps one CloudJob for binding. Update copies the job into change-notifying properties and keeps
 * the job itself, and ObservableJobCollection calls Update again when new data arrives. Two
 * setters derive other values: Status sets IsRunning and ExpiresUtc sets ExpiresIn. OpenCommand
 * brings the job's document forward through the shell's document service, creating and connecting
 * a JobDocumentViewModel when none is open for this job.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows.Input;


namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    /// <summary>
    /// ViewModel class for Job instances.
    /// (Can be switch to INotifyPropertyChanged if to much update overhead)
    /// </summary>
    class JobViewModel : BindableBase
    {
        /// <summary>
        /// Passed on to opened documents, and read in Update to set IsOwner by comparing its
        /// UserName with the job's user.
        /// </summary>
        IClientApi _client;
        Guid _jobId;
        Guid _teamId;
        string _name;
        CloudJobStatus _status;
        string _statusMessage;
        string _jobDescription;
        string _workerNode;
        string _workerTags;
        DateTime _expiresUtc;
        DateTime _createdUtc;
        long _storageSize;
        int _creditsUsed;
        Guid _dataBlobId;
        Guid _logBlobId;
        TimeSpan _expiresIn;
        string _userName;
        string _teamName;
        bool _isRunning;
        bool _isOwner;

        /// <summary>
        /// The latest job given to Update. OpenJobDocument reads its Id and DisplayName.
        /// </summary>
        CloudJob _job;

        public CloudJob Model => _job;

        CloudModelsSummary _modelsSummary;
        public CloudModelsSummary ModelsSummary { get => _modelsSummary; set => SetProperty(ref _modelsSummary, value); }

        SelectedCloudModel _selectedModel;
        public SelectedCloudModel SelectedModel { get => _selectedModel; set => SetProperty(ref _selectedModel, value); }

        public Guid JobId
        {
            get => _jobId;
            set => SetProperty(ref _jobId, value);
        }
        public Guid TeamId
        {
            get => _teamId;
            set => SetProperty(ref _teamId, value);
        }
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string TeamName
        {
            get => _teamName;
            set => SetProperty(ref _teamName, value);
        }

        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public CloudJobStatus Status
        {
            get => _status;
            // Prism runs this callback only when the value differs, so IsRunning changes together
            // with Status.
            set => SetProperty(ref _status, value, () =>
            {
                // Pending counts as running, so IsRunning also covers jobs that have not started.
                IsRunning = value == CloudJobStatus.Started || value == CloudJobStatus.Pending;
            });
        }

        public bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }

        public bool IsOwner
        {
            get => _isOwner;
            set => SetProperty(ref _isOwner, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }
        public string JobDescription
        {
            get => _jobDescription;
            set => SetProperty(ref _jobDescription, value);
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
            // ExpiresIn is recomputed here only when ExpiresUtc changes. While the expiry stays
            // the same, RefreshExpiresIn is what moves the countdown forward.
            set => SetProperty(ref _expiresUtc, value, UpdateExpiresIn);
        }
        public DateTime CreatedUtc
        {
            get => _createdUtc;
            set => SetProperty(ref _createdUtc, value);
        }

        public long StorageSize
        {
            get => _storageSize;
            set => SetProperty(ref _storageSize, value);
        }

        public int CreditsUsed
        {
            get => _creditsUsed;
            set => SetProperty(ref _creditsUsed, value);
        }
        public Guid DataBlobId
        {
            get => _dataBlobId;
            set => SetProperty(ref _dataBlobId, value);
        }
        public Guid LogBlobId
        {
            get => _logBlobId;
            set => SetProperty(ref _logBlobId, value);
        }

        /// <summary>
        /// Time left until expiry as of the last computation; it is negative once the job has
        /// expired.
        /// </summary>
        public TimeSpan ExpiresIn { get => _expiresIn; set => SetProperty(ref _expiresIn, value); }

        public ICommand OpenCommand { get; }

        public JobViewModel(IClientApi client, CloudJob job)
        {
            _client = client;
            OpenCommand = new DelegateCommand(OpenJobDocument);
            // Update runs in the constructor, so _client must already be set for the IsOwner
            // comparison.
            Update(job);
        }

        void OpenJobDocument()
        {
            var docs = MiveLia.Shell.Api.Services.Services.DocumentService;
            // Looks for an open document by job id, so this command opens at most one document per
            // job.
            var doc = docs.Documents.OfType<JobDocumentViewModel>().FirstOrDefault(x => x.JobId == _job.Id);
            if (doc != null)
            {
                doc.IsActive = true;
                return;
            }

            // The document is added and activated before Connect, so it is shown before it
            // receives the client, name and job id.
            doc = new JobDocumentViewModel();
            docs.Documents.Add(doc);
            doc.IsActive = true;
            doc.Connect(_client, _job.DisplayName, _job.Id);
        }

        void UpdateExpiresIn()
        {
            ExpiresIn = ExpiresUtc - DateTime.UtcNow;
        }
        public void Update(CloudJob job)
        {
            _job = job;

            JobId = job.Id;
            TeamId = job.TeamId;
            Name = job.DisplayName;
            Status = job.Status;
            StatusMessage = job.StatusMessage;
            JobDescription = job.Description;
            WorkerNode = job.WorkerNode;
            // Tags become one comma-separated string; for example, tags gpu and large become "gpu,
            // large".
            WorkerTags = string.Join(", ", job.WorkerTags );
            CreatedUtc = job.CreatedUtc;
            // Runs UpdateExpiresIn only if the expiry differs from the previous value.
            ExpiresUtc = job.ExpiresUtc;
            DataBlobId = job.DatabaseBlobId;
            LogBlobId = job.JobLogId;
            UserName = job.User;
            TeamName = job.DisplayName;
            ModelsSummary = job.ModelsSummary;
            SelectedModel = job.SelectedModel;
            StorageSize = job.TotalBlobSize;
            // A plain case-sensitive string comparison of the two user names.
            IsOwner = _client.UserName == job.User;
            CreditsUsed = job.CreditsUsed;
        }

        /// <summary>
        /// Recomputes ExpiresIn from the current clock without needing ExpiresUtc to change, which
        /// keeps the remaining time current between updates.
        /// </summary>
        public void RefreshExpiresIn()
        {
            ExpiresIn = ExpiresUtc - DateTime.UtcNow;
        }
    }
}
