/*
 * Presents one recorded session: its file paths and tracks, its data and label metrics, a status
 * derived from its tag flags, and commands to show, copy or delete its files. AssignFrom fills the
 * view model from an interoperability session model and then has UpdateStatus turn the tag flags
 * into a status and a message. Owner ties the session to a SetViewModel, whose Add and Remove keep
 * the set totals in step. Children hold sessions derived from this one, and they follow this
 * session's owner and owner lock. The commands resolve payload paths against the base path through
 * the storage before touching the file system.
 */
using Brirotra.Io;
using Brirotra.Natrix.DatabaseControls.ViewModels.Collections;
using Brirotra.Natrix.Interoperability;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using Drarelix.Natrix.Object;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Entity;
using Prism.Commands;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Brirotra.Natrix.DatabaseControls.ViewModels
{
    public class SessionViewModel : SessionTreeNode
    {
        #region Private fields
        /// <summary>
        /// The set this session belongs to; it changes only through the Owner setter, so set
        /// membership moves with it.
        /// </summary>
        private SetViewModel _owner;

        private string _labelFilePath;
        private string _dataFilePath;

        private SessionTags _tags;

        private Guid _sessionId;
        private Guid _originalSessionId;

        private SessionStatus _status;
        private string _statusText;

        private ValueRange _range;
        private Shape _shape;
        private Shape _labelShape;
        private uint _sampleRate;
        private uint _labelSampleRate;
        private TimeSpan _dataLength;

        private TimeSpan _labelLength;
        private double _annotated;

        /// <summary>
        /// Storage and base path together turn the relative payload paths kept on this session into
        /// storage items.
        /// </summary>
        private IStorage _storage;
        private string _basePath;
        /// <summary>
        /// Callback run whenever IsSelected actually changes, in either direction.
        /// </summary>
        private Action _onSelected;

        private int _numberOfLabels;

        private SymbolHistogram _histogram;
        private string _sessionFilePath;

        private ITrackEntity _labelTrack;
        private ITrackEntity _dataTrack;
        private double _score;

        private bool _ownerLocked = false;

        private bool _isDisabled = false;
        private bool _isSelected = false;
        private List<ITrackEntity> _availableLabelTracks;
        private List<ITrackEntity> _availableDataTracks;
        private ObservableCollection<PredefinedLabelViewModel> _predefinedLabels;
        #endregion
        #region Public Props and Commands
        public SetViewModel Owner
        {
            get => _owner;
            set
            {
                // The previous owner is kept so that, on a real change, the session leaves the old
                // set and joins the new one, and those calls update each set's totals. Children
                // then receive the same owner. Assigning the current owner again does nothing.
                var old = _owner;
                if (SetProperty(ref _owner, value))
                {
                    old?.Remove(this);
                    value?.Add(this);

                    UpdateOwnerOfAugmentedVersions();
                }
            }
        }

        public bool OwnerLocked
        {
            get => _ownerLocked;
            set
            {
                // A changed value flows into every child, and each child's own setter passes it
                // further down, so the whole subtree ends up with the same lock.
                if (SetProperty(ref _ownerLocked, value))
                {
                    foreach(var e in Children)
                    {
                        e.OwnerLocked = value;
                    }
                }
            }
        }

        public ICommand SetOwnerLockedCommand { get; }

        public string LabelFilePath
        {
            get => _labelFilePath;
            set => SetProperty(ref _labelFilePath, value);
        }

        /// <summary>
        /// DateTime.MinValue means no timestamp has been loaded yet, and PayloadFilesModifiedOnDisk
        /// then reports the payload as modified.
        /// </summary>
        public DateTime LabelFileLastModified { get; private set; } = DateTime.MinValue;

        public string DataFilePath
        {
            get => _dataFilePath;
            set => SetProperty(ref _dataFilePath, value);
        }

        public DateTime DataFileLastModified { get; private set; } = DateTime.MinValue;


        public string SessionFilePath
        {
            get => _sessionFilePath;
            private set => SetProperty(ref _sessionFilePath, value);
        }

        /// <summary>
        /// Folder of the session file; Path.GetDirectoryName returns null while SessionFilePath is
        /// still null, before AssignFrom has run.
        /// </summary>
        public string SessionDirectory
        {
            get {
                return Path.GetDirectoryName(SessionFilePath);
            }
        }

        public ITrackEntity LabelTrack
        {
            get => _labelTrack;
            set => SetProperty(ref _labelTrack, value);
        }

        public List<ITrackEntity> AvailableLabelTracks
        {
            get => _availableLabelTracks;
            set => SetProperty(ref _availableLabelTracks, value);
        }

        public ITrackEntity DataTrack
        {
            get => _dataTrack;
            set => SetProperty(ref _dataTrack, value);
        }

        public List<ITrackEntity> AvailableDataTracks
        {
            get => _availableDataTracks;
            set => SetProperty(ref _availableDataTracks, value);
        }


        /// <summary>
        /// SessionId is file GUID.
        /// </summary>
        public Guid SessionId
        {
            get => _sessionId;
            private set => SetProperty(ref _sessionId, value);
        }

        /// <summary>
        /// OriginalSessionId is used for child sessions to refer to that original session.
        /// </summary>
        public Guid OriginalSessionId
        {
            get => _originalSessionId;
            set {
                if (SetProperty(ref _originalSessionId, value))
                {
                    // IsChildSession is computed, so its change has to be announced here for
                    // bindings on it to update.
                    RaisePropertyChanged(nameof(IsChildSession));
                }
            }
        }

        /// <summary>
        /// True only when an original id is set and a session with that id is in the same set; a
        /// session whose original lies in another set counts as top-level. Reading it enumerates
        /// Owner.
        /// </summary>
        public bool IsChildSession => OriginalSessionId != Guid.Empty && Owner.Any(x => x.SessionId == OriginalSessionId);

        public string StatusText
        {
            get => _statusText;
            private set => SetProperty(ref _statusText, value);
        }

        public SessionStatus Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        public SessionTags Tags
        {
            get => _tags;
            set
            {
                // This overload runs UpdateStatus after the field is stored and before change
                // notification, but only when the flags differ. A missing data track or a missing
                // label track disables the session; any other value, including no flags, enables
                // it.
                if(SetProperty(ref _tags, value, UpdateStatus))
                {
                    if (value.HasFlag(SessionTags.DataTrackMissing) || value.HasFlag(SessionTags.LabelTrackMissing))
                    {
                        IsDisabled = true;
                    } else
                    { 
                        IsDisabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Min and max value for all channels.
        /// </summary>
        public ValueRange Range
        {
            get => _range;
            private set => SetProperty(ref _range, value);
        }

        public TimeSpan DataLength
        {
            get => _dataLength;
            private set => SetProperty(ref _dataLength, value);
        }

        public TimeSpan LabelLength
        {
            get => _labelLength;
            private set => SetProperty(ref _labelLength, value);
        }

        public Shape Shape
        {
            get => _shape;
            private set => SetProperty(ref _shape, value);
        }

        public Shape LabelShape
        {
            get => _labelShape;
            private set => SetProperty(ref _labelShape, value);
        }

        public uint SampleRate
        {
            get => _sampleRate;
            private set => SetProperty(ref _sampleRate, value);
        }

        public uint LabelSampleRate
        {
            get => _labelSampleRate;
            private set => SetProperty(ref _labelSampleRate, value);
        }

        public double Annotated
        {
            get => _annotated;
            private set => SetProperty(ref _annotated, value);
        }

        public SymbolHistogram Histogram
        {
            get => _histogram;
            private set => SetProperty(ref _histogram, value);
        }

        public Dictionary<Guid, CustomColumnValue> CustomColumnValueByColumnId { get; set; }

        public double Score
        {
            get => _score;
            set => SetProperty(ref _score, value);
        }

        public int NumberOfLabels
        {
            get => _numberOfLabels;
            private set => SetProperty(ref _numberOfLabels, value);
        }

        public bool IsDisabled
        {
            get => _isDisabled;
            set => SetProperty(ref _isDisabled, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The callback runs on both selecting and deselecting, but not when the same value
                // is set again.
                if (SetProperty(ref _isSelected, value))
                {
                    _onSelected?.Invoke();
                }
            }
        }

        public ICommand OpenDirectoryCommand { get; }
        public ICommand CopyPathCommand { get; }
        #endregion

        public ICommand DeleteCommand { get; }

        public SessionViewModel(IStorage storage, string basePath, ObservableCollection<PredefinedLabelViewModel> predefinedLabels, Action onSelected, ObservableCollection<SessionViewModel> children = null)
            : base(children)
        {
            this._storage = storage;
            this._basePath = basePath;
            this._predefinedLabels = predefinedLabels;

            this._onSelected = onSelected;

            CustomColumnValueByColumnId = new();

            // Both timestamps start at MinValue, so a fresh session reports its payload as
            // modified until AssignFrom supplies real times.
            this.LabelFileLastModified = DateTime.MinValue;
            this.DataFileLastModified = this.LabelFileLastModified;

            this.Histogram = new SymbolHistogram();
            // Status starts as Ok without running UpdateStatus; AssignFrom replaces it from the
            // tags.
            this.Status = SessionStatus.Ok;
            // Open and copy take a payload path relative to the base path as their command
            // parameter.
            OpenDirectoryCommand = new DelegateCommand<string>(OpenDirectory);
            CopyPathCommand = new DelegateCommand<string>(CopyPath);
            DeleteCommand = new DelegateCommand(DeleteSession);

            SetOwnerLockedCommand = new DelegateCommand(SetOwnerLocked);
        }

        private void SetOwnerLocked()
        {
            // Locks this session and its direct children; for a real change, the property setter
            // already carries the lock further down the subtree.
            this.OwnerLocked = true;

            foreach(var child in Children)
            {
                child.OwnerLocked = true;
            }
        }

        private void DeleteSession()
        {
            // The set asks the user to confirm; when cancelled the session stays in the set and
            // keeps its place in its original's Children.
            Owner?.RemoveSessionFromDatabase(this);
            // Staying in the set means the user cancelled or the removal failed.
            if (Owner != null && Owner.Contains(this))
                return;

            // After removal, Owner still refers to the former set, which is searched for the
            // original so this session can be taken out of the original's Children. A session with
            // no original, or whose original is no longer in the set, needs nothing more.
            if (OriginalSessionId != Guid.Empty)
            {
                var original = this.Owner?.FirstOrDefault(x => x.SessionId == OriginalSessionId);
                if (original == null)
                    return;

                original.Children.Remove(this);
            }
        }

        private void OpenDirectory(string payloadPath)
        {
            // For base "data" and parameter "s1/a.csv", the storage is asked for the normalized
            // form of "data/s1/a.csv".
            payloadPath = PathEx.Normalize(_basePath + "/" + payloadPath);

            // Only a FileStorageItem carries a file system path; any other item kind, or a null
            // result, ends in the error dialog.
            var fsPath = (_storage.GetInfo(payloadPath) as FileStorageItem)?.FileSystemPath;

            if (fsPath == null)
            {
                var systemDialogService = ContainerLocator.Current.Resolve<ISystemDialogService>();
                systemDialogService.ShowErrorDialog("Unable to find file " + payloadPath + " in explorer.");

                return;
            }

            try
            {
                // The /select switch makes Explorer open the containing folder with the file
                // highlighted, and the quotes keep paths with spaces in one argument.
                Process.Start("explorer.exe", "/e, /select, \"" + fsPath + "\"");
            }
            catch (Exception e)
            {
                // Any failure to start Explorer is shown to the user instead of leaving the
                // command.
                System.Windows.MessageBox.Show(e.Message, "Unable to open file", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CopyPath(string payloadPath)
        {
            payloadPath = PathEx.Normalize(_basePath + "/" + payloadPath);

            // Resolved the same way as in OpenDirectory; the clipboard receives the file system
            // path, not the storage path, and clipboard errors are shown in a message box.
            var fsPath = (_storage.GetInfo(payloadPath) as FileStorageItem)?.FileSystemPath;

            if (fsPath == null)
            {
                var systemDialogService = ContainerLocator.Current.Resolve<ISystemDialogService>();
                systemDialogService.ShowErrorDialog("Unable to find file " + payloadPath + " in explorer.");

                return;
            }

            try
            {
                Clipboard.SetText(fsPath);
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "Unable to copy path", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void UpdateOwnerOfAugmentedVersions()
        {
            // Moves every child into this session's set; each child's Owner setter then repeats
            // this for its own children.
            foreach(var e in Children)
            {
                e.Owner = this.Owner;
            }
        }

        public void UpdateStatus()
        {
            // Reset first, so Status None after the loop means that no flag matched.
            Status = SessionStatus.None;
            StatusText = "";

            // Enum.GetValues yields every defined SessionTags value in ascending numeric order,
            // and each is masked against Tags, so only flags present in Tags reach a case. Once a
            // flag sets Error, the loop stops at the next value, so the first error in that order
            // supplies the text and no later warning can lower the status. Among warnings, a later
            // matching flag overwrites the text of an earlier one.
            foreach (var code in Enum.GetValues(typeof(SessionTags)))
            {
                if (Status == SessionStatus.Error)
                    break; // A single error is enough

                // Example: when Tags holds only LabelsUnsorted, every other value masks to None
                // and is skipped, which leaves Status Warning with the unsorted-labels text.
                switch (Tags & (SessionTags)code)
                {
                    case SessionTags.None:
                        continue;
                    case SessionTags.LabelsIoError:
                        Status = SessionStatus.Error;
                        StatusText = "Failed to open or parse label file.";
                        break;
                    case SessionTags.LabelsMissing:
                        if (Status != SessionStatus.Error)
                        {
                            Status = SessionStatus.Warning;
                            StatusText = "No labels in label file.";
                        }
                        break;
                    case SessionTags.LabelsUnsorted:
                        Status = SessionStatus.Warning;
                        StatusText = "Label file not sorted by time.";
                        break;
                    case SessionTags.LabelsInvalidLength:
                        Status = SessionStatus.Error;
                        StatusText = "Label file contains label(s) of zero or negative length.";
                        break;
                    case SessionTags.LabelsOverlapping:
                        Status = SessionStatus.Error;
                        StatusText = "Label is overlapping other labels";
                        break;
                    case SessionTags.LabelsInvalidSymbol:
                        Status = SessionStatus.Error;
                        StatusText = "Label with empty text or only white space.";
                        break;
                    case SessionTags.LabelsPartialOutsideData:
                        Status = SessionStatus.Error;
                        StatusText = "There is one or more label(s) that are partial outside the data.";
                        break;
                    case SessionTags.DataInconsistentShape:
                        Status = SessionStatus.Error;
                        StatusText = "Some row(s) have the wrong number of columns.";
                        break;
                    case SessionTags.DataIoError:
                        Status = SessionStatus.Error;
                        StatusText = "Failed to open or parse data file.";
                        break;
                    case SessionTags.DataEmpty:
                        Status = SessionStatus.Error;
                        StatusText = "No samples in data file.";
                        break;
                    case SessionTags.DataUnsorted:
                        Status = SessionStatus.Error;
                        StatusText = "Timestamps in data file are unsorted.";
                        break;
                    case SessionTags.DataTimestampsNotUnique:
                        Status = SessionStatus.Error;
                        StatusText = "Timestamps in data file are not unique.";
                        break;
                    case SessionTags.DataTimestampsNotUniqueAsFloat32:
                        Status = SessionStatus.Error;
                        StatusText = "Timestamps in data file are too large. Please make sure that timestamps start at 0.";
                        break;
                    case SessionTags.FrequencyNotConsistentWarning:
                        if (Status != SessionStatus.Error)
                        {
                            Status = SessionStatus.Warning;
                            StatusText = "Frequency differs by 5%-20% from most frequent value. See message below.";
                        }
                        break;
                    case SessionTags.FrequencyNotConsistentError:
                        Status = SessionStatus.Error;
                        StatusText = "Frequency differs by > 20% from most frequent value. See message below.";
                        break;
                    case SessionTags.DataTrackMissing:
                        Status = SessionStatus.Warning;
                        StatusText = "Data track is missing.";
                        break;
                    case SessionTags.LabelTrackMissing:
                        Status = SessionStatus.Warning;
                        StatusText = "Label track is missing.";
                        break;
                    case SessionTags.LabelDataInconsistentShape:
                        Status = SessionStatus.Error;
                        StatusText = "Some row(s) have the wrong number of columns in label.";
                        break;
                    default:
                        Status = SessionStatus.Error;
                        StatusText = $"Unknown status code {Tags & (SessionTags)code}.";
                        break;
                }
            }

            // No matching flag leaves None, which becomes Ok with its own message.
            if (Status == SessionStatus.None)
            {
                Status = SessionStatus.Ok;
                StatusText = "No anomalies found.";
            }


        }

        public void ClearMeta()
        {
            // Here None marks the metadata as unavailable; UpdateStatus never leaves None behind,
            // since it turns it into Ok.
            Status = SessionStatus.None;
            StatusText = "No meta data available.";
        }

        public bool PayloadFilesModifiedOnDisk()
        {
            // If meta data is not availalbe, we assume payload is modified
            if (this.DataFileLastModified == DateTime.MinValue || this.LabelFileLastModified == DateTime.MinValue)
            {
                return true;
            }

            // A null GetInfo result gives a null time, which never equals the stored DateTime, so
            // a file that cannot be found also counts as modified. Both files are looked up
            // relative to the base path, as the commands do.
            var dataFileLastModified = _storage.GetInfo(PathEx.Normalize(_basePath + "/" + DataFilePath))?.Modified;
            if (dataFileLastModified != this.DataFileLastModified)
            {
                return true;
            }

            // The label file is checked only when the data file time still matches.
            var labelFileLastModified = _storage.GetInfo(PathEx.Normalize(_basePath + "/" + LabelFilePath))?.Modified;
            if (labelFileLastModified != this.LabelFileLastModified)
            {
                return true;
            }

            return false;
        }

        public void AssignFrom(Natrix.Interoperability.Session model)
        {
            this.Range = model.DataRange;
            // DataRange.Length is read as seconds, so a range of length 120 gives a DataLength of
            // two minutes.
            this.DataLength = TimeSpan.FromSeconds(model.DataRange.Length);
            this.Name = model.Name;

            this.DataFilePath = PathEx.Normalize(model.DataFilePath);
            this.DataFileLastModified = model.DataFileLastModified;
            this.LabelFilePath = PathEx.Normalize(model.LabelFilePath);
            this.LabelFileLastModified = model.LabelFileLastModified;
            this.SessionFilePath = PathEx.Normalize(model.SessionFilePath);
            this.LabelTrack = model.LabelTrack;
            // ToList copies the model's track sequences, and a null sequence stays null.
            this.AvailableLabelTracks = model.AvailableLabelTracks?.ToList();
            this.DataTrack = model.DataTrack;
            this.AvailableDataTracks = model.AvailableDataTracks?.ToList();

            this.SessionId = model.SessionId;
            // Going through the setter also raises IsChildSession, so bindings on it see the new
            // value.
            this.OriginalSessionId = model.OriginalSessionId;

            // Going through the setter passes the lock on to the children already present.
            this.OwnerLocked = model.OwnerLocked;
            // The model's dictionary reference replaces the empty one created in the constructor.
            this.CustomColumnValueByColumnId = model.CustomColumnValueByColumnId;

            this.Shape = model.Shape;
            this.SampleRate = model.SampleRate;

            this.LabelShape = model.LabelShape;
            this.LabelSampleRate = model.LabelSampleRate;

            // If the flags equal the current ones, the setter skips UpdateStatus. The explicit
            // call recomputes the status in every case, for example after ClearMeta set it to
            // None.
            Tags = model.Tags;
            UpdateStatus();

            Histogram = model.Histogram;
            // Label totals are read from the histogram, so LabelLength and NumberOfLabels agree
            // with it.
            LabelLength = model.Histogram.TotalLength;
            NumberOfLabels = model.Histogram.TotalCount;

            // Share of data time covered by labels: 30 s of labels over 120 s of data gives 0.25,
            // and a zero data length gives 0 instead of a division by zero.
            Annotated = DataLength.TotalSeconds == 0 ? 0 : LabelLength.TotalSeconds / DataLength.TotalSeconds;
        }
    }
}
