/*
 * Base for file-backed documents that act as an IProject: it tracks the modified flag, owns the
 * storage the document lives in, and coalesces validation requests. ValidateProject restarts a 100
 * ms DispatcherTimer, so a burst of calls leads to a single ProcessModelInternal; the base version
 * stops the timer so each restart ticks once. Setting Storage detaches and disposes the previous
 * instance, subscribes to its change events, and starts the watcher for FileStorage. Those events
 * track renames of the document's file and mark it modified when the file changes.
 */
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using System;
using System.Windows.Threading;
using System.IO;
using Prism.Commands;
using Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using MiveLia.Modules.SolutionExplorer.Api;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    public abstract class ValidatedDocumentViewModelBase : FileDocumentViewModel, IProject
    {
        private readonly DispatcherTimer _processTimer;
        private string _errorMessage;
        private string _infoMessage;
        private IStorage _storage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set => SetProperty(ref _infoMessage, value);
        }

        public IPreferencesService Preferences { get; }

        public IStorage Storage
        {
            get => _storage;
            set
            {
                if (!ReferenceEquals(_storage, value) && _storage != null)
                {
                    _storage.Changed -= Storage_Changed;
                    _storage.Dispose();
                }
                _storage = value;
                StartFileWatcher();
            }
        }

        public string FilePath { get; set; }

        public void SetModified()
        {
            IsModified = true;
        }

        public void ValidateProject()
        {
            if (_processTimer != null)
            {
                _processTimer.Stop();
                _processTimer.Start();
            }   
        }

        public void ClearModified()
        {
            IsModified = false;
        }

        protected ValidatedDocumentViewModelBase(IPreferencesService preferencesService)
        {
            Preferences = preferencesService;
            _processTimer = new DispatcherTimer();
            _processTimer.Tick += (s, e) =>
            {
                ProcessModelInternal();
            };
            _processTimer.Interval = TimeSpan.FromMilliseconds(100);
        }

        /// <summary>
        /// Overrides do the processing; when they call this base version, the timer stops and does
        /// not tick again until the next ValidateProject.
        /// </summary>
        public virtual void ProcessModelInternal()
        {
            _processTimer.Stop();
        }

        protected void Storage_Changed(object sender, StorageMonitorEventArgs e)
        {
            // #1 Important to compare path to document relative path.
            if (e.Events.HasFlag(StorageMonitorChangeType.Renamed) && e.OldPath == FilePath)
            {
                // For a rename, the full path is rebuilt from the storage root and new relative
                // path for SetFilePath. FilePath is reset to "/" plus the file name, so later
                // events compared against it keep matching.
                var currentDir = ((FileStorage)Storage).RootDirectory;
                var fullPath = currentDir + "/" + e.Path;
                DispatcherHelper.Invoke(() =>
                {
                    SetFilePath(fullPath);

                    FilePath = "/" + Path.GetFileName(e.Path);
                });
            }

            if (e.Events.HasFlag(StorageMonitorChangeType.Modified) && e.Path == FilePath)
            {
                DispatcherHelper.Invoke(() =>
                {
                    SetModified();
                });
            }
        }

        private void StartFileWatcher()
        {
            if (Storage == null)
            {
                return;
            }
            
            Storage.Changed += Storage_Changed;
            // Every storage gets the change handler, but only FileStorage has a watcher to start.
            if (!(Storage is FileStorage fileStorage))
            {
                return;
            }

            fileStorage.StartFileWatcher();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Storage.Dispose();
            }
        }
        
    }
}
