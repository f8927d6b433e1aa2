/*
 * Shows the cloud's blobs as a document that polls the client every two seconds and keeps one
 * BlobViewModel per blob id. Each successful poll updates existing rows in place, drops rows the
 * server no longer lists, appends new ones, then recomputes the count and total size. A failed
 * poll sets an error message and empties the list. Download asks for a target file and streams the
 * blob there as a background task, delete asks for confirmation first, and Dispose stops the
 * polling.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Helpers;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Documents
{
    internal class BlobListDocumentViewModel : DocumentBase
    {
        private readonly ISystemDialogService _dialogService;
        private readonly ITaskService _taskService;
        /// <summary>
        /// Null after a successful poll; holds the failure text, including the exception message,
        /// after a failed one.
        /// </summary>
        private string _noConnectionError;
        private IClientApi _client;
        private DispatcherTimer _updateTimer;

        /// <summary>
        /// NumberOfBlobs and TotalSize change only after a successful poll, so after a failure they
        /// keep their last values while Blobs is empty.
        /// </summary>
        private int _numberOfBlobs;
        private long _totalSize;


        public ObservableCollection<BlobViewModel> Blobs { get; }


        public ICommand DeleteBlobCommand { get; }
        public ICommand DownloadBlobCommand { get; }



        public int NumberOfBlobs
        {
            get => _numberOfBlobs;
            set => SetProperty(ref _numberOfBlobs, value);
        }

        public long TotalSize
        {
            get => _totalSize;
            set => SetProperty(ref _totalSize, value);
        }


        public string NoConnectionError
        {
            get => _noConnectionError;
            set => SetProperty(ref _noConnectionError, value);
        }

        public BlobListDocumentViewModel(IDocumentService documentService, ISystemDialogService dialogService, ITaskService taskService, IClientApi clientApi)
        {
            _dialogService = dialogService;
            _taskService = taskService;
            _client = clientApi;
            Blobs = new ObservableCollection<BlobViewModel>();
            DeleteBlobCommand = new DelegateCommand<BlobViewModel>(DeleteBlob);
            DownloadBlobCommand = new DelegateCommand<BlobViewModel>(DownloadBlob);
            Title = "Blobs";
            Description = "List of cloud blobs";
            // The DispatcherTimer raises Tick on the dispatcher thread, so the tick handler can
            // change the bound Blobs collection directly.
            _updateTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(2)
            };
            _updateTimer.Tick += UpdateTimerOnTick;
            // Polling starts as soon as the document is built, and the first refresh comes one
            // interval (two seconds) later, not at once.
            _updateTimer.Start();
        }

        private void DownloadBlob(BlobViewModel obj)
        {
            // The file name is prefilled from the blob's DisplayName; a cancelled dialog or blank
            // path ends here with nothing started.
            string targetFile = _dialogService.ShowSaveFileBrowserDialog("All Files (*.*)|*.*", null, obj.DisplayName);

            if (string.IsNullOrWhiteSpace(targetFile))
                return;


            _taskService.StartNew("Downloading BLOB", $"Downloading BLOB {obj.DisplayName}", o =>
            {
                // The callback passes the client's message m and progress p through to the task's
                // progress display. The task's cancellation token is passed on to the download.
                Stream s = _client.DownloadBlob(obj.Id, (m, p) =>
                {
                    o.Progress = p;
                    o.Description = m;
                }, o.CancellationToken).Result;

                // Both streams are disposed when the copy ends, even if it throws.
                using (s)
                using (FileStream fs = File.OpenWrite(targetFile))
                {
                    // File.OpenWrite does not truncate an existing file. Without this line,
                    // writing a 4-byte blob over a 10-byte file would leave the old 6 trailing
                    // bytes.
                    fs.SetLength(0);
                    s.CopyTo(fs);
                }
            });
        }


        private async void DeleteBlob(BlobViewModel obj)
        {
            try
            {
                var answer = _dialogService.ShowQuestionDialog($"Delete BLOB {obj.Id}?", MessageBoxButton.OKCancel, "_Yes", "_No", "_Delete", "_Cancel", "Do this for all items", false, null, "Delete BLOB");


                // Any answer other than OK, including closing the dialog, leaves the blob alone.
                if (answer.Result != ButtonResult.OK)
                    return;

                await _client.DeleteBlob(obj.Id, CancellationToken.None);
                // The row is removed only after the server delete succeeds; on failure the error
                // is shown and the row stays.
                Blobs.Remove(obj);
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog(e.Message);
            }
        }

        private async void UpdateTimerOnTick(object sender, EventArgs e)
        {
            // With no client there is nothing to poll, and the tick does nothing.
            if (_client is null)
                return;

            try
            {
                // Keyed by blob Id for lookup; if two blobs share an Id, ToDictionary throws and
                // the tick takes the error path.
                Dictionary<Guid, CloudBlob> blobs = (await _client.GetBlobList()).ToDictionary(x => x.Id, x => x);

                // Iterates a copy because rows are removed from Blobs inside the loop.
                foreach (BlobViewModel blobView in Blobs.ToList())
                {
                    if (blobs.TryGetValue(blobView.Id, out CloudBlob blob))
                    {
                        blobView.Update(blob);
                        // Removing matched ids leaves only new blobs in the dictionary. Example:
                        // rows A,B and server list B,C gives A removed, B updated, C added.
                        blobs.Remove(blobView.Id);
                    }
                    else
                    {
                        Blobs.Remove(blobView);
                    }
                }

                Blobs.AddRange(blobs.Values.Select(x => new BlobViewModel(this, x)));
                NoConnectionError = null;
                NumberOfBlobs = Blobs.Count;
                TotalSize = Blobs.Sum(x => x.Size);
            }
            catch (Exception ex)
            {
                NoConnectionError = $"Failed to receive BLOB list.\nPlease check you Cloud settings in preferences.\n{ex.Message}";
                // The list is emptied so stale rows are not shown beside the error.
                Blobs.Clear();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopping the timer and detaching the handler ends polling once the document is
                // disposed.
                _updateTimer.Stop();
                _updateTimer.Tick -= UpdateTimerOnTick;
                _updateTimer = null;
            }
            base.Dispose(disposing);
        }

    }
}
