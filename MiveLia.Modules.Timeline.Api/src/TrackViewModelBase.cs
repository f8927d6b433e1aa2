/*
 * Abstract base view model for one timeline track. Name, file path and interval are read through
 * an ITrackRepository, while visibility, height, sort order and their locks are kept locally. It
 * listens to the repository and to its timeline. Repository changes re-raise its own properties,
 * push interval changes to the clock service, rescan on a new file and keep ErrorMessage in step
 * with a missing payload. As a dynamic property-state provider it records which grid properties
 * carry its two marker attributes and reports them read-only while the timeline is virtual or
 * playing. Dispose detaches both subscriptions and disposes the repository.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using Brirotra;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using Prism.Commands;
using Prism.Dialogs;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Represents a track object with its data repository and method for accepting a visualizer. The visualizer is a UI created by
    /// the type of import module that was used to create this track.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(RequireCategoryTypeConverter))]
    [ShowLockablePropertyColumn(LockGroupPropertyName = nameof(Name))]
    public abstract class TrackViewModelBase : Wpf.BindableTracked, ITrackViewModel, IDynamicPropertyStateProvider
    {
        /// <summary>
        /// Set to null by Dispose; the null-conditional members then return null or their fallback
        /// values.
        /// </summary>
        ITrackRepository _dataRepository;
        /// <summary>
        /// The same object as _dataRepository when it also implements ILocalTrackRepository,
        /// otherwise null. FileName is read and written only through it.
        /// </summary>
        private ILocalTrackRepository _localTrackRepository;
        private bool _visible;
        private bool _highlight;
        private int _sortOrder;
        private double _height;
        private ITrackOverview _overviewScroller;
        private readonly IPropertiesService _propertiesService;
        private bool _metaModified;
        private bool _payloadModified;
        private bool _visibleIsLocked;
        private bool _sortOrderLocked;
        private bool _heightLocked;
        private TrackClock _clock;
        private string _errorMessage;
        private bool _isPreviewOnly;
        private bool _isEnabled;
        /// <summary>
        /// Height saved when the track is hidden so that showing it can restore it; zero means
        /// there is nothing to restore.
        /// </summary>
        private double _oldHeight;
        
        /// <summary>
        /// Marker attribute: properties carrying it are reported read-only while Timeline.IsVirtual
        /// is true. They are detected in OnDynamicPropertyCreated.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)] protected class IsReadonlyWhenVirtualTrack : Attribute { }
        
        /// <summary>
        /// Marker attribute: properties carrying it are reported read-only while Timeline.IsPlaying
        /// is true.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)] protected class IsReadonlyWhenPlaying : Attribute { }

        /// <summary>
        /// Names of grid properties found carrying each marker, filled as the grid creates property
        /// models. The HashSet ignores a property created a second time.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<string> _isReadonlyWhenVirtualTrackProperties = new();
        private readonly System.Collections.Generic.HashSet<string> _isReadonlyWhenPlayingProperties = new();
        
        public abstract bool CanResize { get; }
        public abstract void SavePayload();

        #region INotifyable interface

        [Browsable(false)]
        public string PayloadStreamFormat => _dataRepository?.PayloadStreamFormat;

        #endregion INotifyable interface

        #region Properties

        [IsReadonlyWhenVirtualTrack]
        [DisplayName("Track Name")]
        [Category("Track")]
        public virtual string Name
        {
            get => _dataRepository?.TrackName;
            set
            {
                // An equal value returns early, so no modification is flagged. No change
                // notification is raised here; Name is re-raised when the repository reports its
                // TrackName change. Without a repository the value is dropped, but MetaModified is
                // still set.
                if (value == _dataRepository?.TrackName) return;
                if (_dataRepository is not null)
                    _dataRepository.TrackName = value;
                MetaModified = true;
            }
        }
        
        [IsReadonlyWhenPlaying]
        [DisplayName("Payload File Path")]
        [Editor(typeof(BrowsePayloadFileEditor), typeof(PropertyEditor))]
        [Category("Track")]
        public virtual string FileName
        {
            get => _localTrackRepository?.FileName;
            set
            {
                // The change is raised here directly. When the repository then reports FileName,
                // OnDataRepositoryPropertyChanged raises it again and may rescan the payload.
                if (value == _localTrackRepository?.FileName) return;
                if (_localTrackRepository is not null)
                    _localTrackRepository.FileName = value;
                RaisePropertyChanged();
                MetaModified = true;
            }
        }
        
        [DisplayName("Track Length")]
        [Category("Track")]
        public virtual TimeInterval TrackInterval => _dataRepository?.TrackInterval ?? TimeInterval.Zero;

        /// <summary>
        /// Falls back to Name, which is itself null without a repository.
        /// </summary>
        public string SaveDescription => _dataRepository?.SaveDescription ?? Name;
        
        [Category("Visual")]
        [DisplayName("Visible")]
        [LockableProperty(nameof(VisibleLocked))]
        public bool Visible
        {
            get => _visible;
            set
            {
                // Hiding saves the current height and collapses Height to 0; showing restores the
                // saved height only if it is positive. Example: at 180, hiding sets _oldHeight to
                // 180 and Height to 0, and showing sets Height back to 180. These Height changes
                // run before _visible is updated.
                if (value != _visible)
                {
                    if (!value)
                    {
                        _oldHeight = _height; 
                        Height = 0;
                    } else if (_oldHeight > 0)
                    {
                        Height = _oldHeight;
                    }
                }
                // SetProperty returns false for an unchanged value. CanResize is abstract and is
                // re-announced so bindings re-read it with the new visibility.
                if (!SetProperty(ref _visible, value)) return;
                RaisePropertyChanged(nameof(CanResize));
                RaisePropertyChanged(nameof(Height));
            }
        }

        public bool VisibleLocked { get => _visibleIsLocked; set => SetProperty(ref _visibleIsLocked, value); }
        public bool Highlight { get => _highlight; set => SetProperty(ref _highlight, value); }
        [Browsable(false)]
        public string ErrorMessage { get => _errorMessage; set => SetProperty(ref _errorMessage, value); }

        [Browsable(false)]
        public bool RepositoryHasError => _dataRepository.PayloadFileNotFound;
        
        [Category("Visual")]
        [DisplayName("Sort Order")]
        [ReadOnly(true)]
        [LockableProperty(nameof(SortOrderLocked))]
        [Editor(typeof(SortOrderEditor), typeof(PropertyEditor))]
        public int SortOrder
        {
            get => _sortOrder;
            set => SetProperty(ref _sortOrder, value);
        }
        public bool SortOrderLocked { get => _sortOrderLocked; set => SetProperty(ref _sortOrderLocked, value); }
        public bool MetaModified { get => _metaModified; set => SetProperty(ref _metaModified, value); }
        public bool PayloadModified { get => _payloadModified; set => SetProperty(ref _payloadModified, value); }
        public ObservableCollection<ITrackVisualizer> Visualizers { get; }

        public ITrackOverview OverviewScroller
        {
            get => _overviewScroller;
            protected set
            {
                SetProperty(ref _overviewScroller, value);
            }
        }

        [Category("Visual")]
        [DisplayName("Height")]
        [LockableProperty(nameof(HeightLocked))]
        public double Height
        {
            get => _height;
            set
            {
                // Upper clamp only: 2500 becomes 2000, while negative values pass through
                // unchanged.
                if (value > 2000)
                {
                    value = 2000;
                }
                if (!SetProperty(ref _height, value)) return;
                RaisePropertyChanged();
            }
        }

        public TrackClock Clock
        {
            get => _clock;
            set => SetProperty(ref _clock, value);
        }

        public bool HeightLocked { get => _heightLocked; set => SetProperty(ref _heightLocked, value); }

        public bool IsPreviewOnly { get => _isPreviewOnly; set => SetProperty(ref _isPreviewOnly, value); }

        public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value); }
        
        public ITimelineViewModel Timeline { get; }
        /// <summary>
        /// Read straight from the repository, so it requires that Dispose has not run.
        /// </summary>
        public TimeCodedType TimeCodedType => _dataRepository.TimeCodedType;

        public ICommand DeleteTrackCommand { get; }
        public ICommand CheckPayloadHashCommand { get; }
        public ICommand ScanPayloadCommand { get; }
        public ICommand MoveTrackUpCommand { get; }
        public ICommand MoveTrackDownCommand { get; }
        public ICommand HideTrackCommand { get; }
        public ICommand ShowTrackCommand { get; }
        public ICommand SelectCommand { get; }

        #endregion Properties

        /// <summary>
        /// dataRepository must be non-null here, because PayloadFileNotFound and Mode are read from
        /// it directly. Fields are assigned directly rather than through their setters, so no
        /// change notifications fire and the Visible height logic is skipped. The track starts
        /// visible, 180 high, with all locks on. It is preview-only when the repository is
        /// read-only.
        /// </summary>
        public TrackViewModelBase(ITimelineViewModel timeline, ITrackRepository dataRepository, IPropertiesService propertiesService)
        {
            _propertiesService = propertiesService;
            _dataRepository = dataRepository;
            _localTrackRepository = dataRepository as ILocalTrackRepository;
            this.Visualizers = new ObservableCollection<ITrackVisualizer>();
            this.Timeline = timeline ?? throw new ArgumentNullException(nameof(timeline));
            if (_dataRepository.PayloadFileNotFound)
            {
                ErrorMessage = $"Payload file not found: {FileName}. Try changing the file path in the properties window.";
            }
            _visible = true;
            _visibleIsLocked = true;
            _height = 180;
            _heightLocked = true;
            _isPreviewOnly = dataRepository.Mode == RepositoryMode.Readonly;
            _sortOrderLocked = true;
            SelectCommand = new DelegateCommand(ExecuteSelectCommand);
            DeleteTrackCommand = new DelegateCommand(ExecuteDeleteTrackCommand);
            // Both commands observe Visible so their CanExecute is re-evaluated on each change;
            // only one of the pair is enabled at a time.
            HideTrackCommand = new DelegateCommand(() => Visible = false, () => Visible).ObservesProperty(() => Visible);
            ShowTrackCommand = new DelegateCommand(() => Visible = true, () => !Visible).ObservesProperty(() => Visible);
            CheckPayloadHashCommand = new DelegateCommand(ExecuteCheckPayloadHashCommand);
            ScanPayloadCommand = new DelegateCommand(ExecuteScanPayloadCommand);
            MoveTrackUpCommand = new DelegateCommand(MoveTrackUp);
            MoveTrackDownCommand = new DelegateCommand(MoveTrackDown);
            if (dataRepository is not null)
                dataRepository.PropertyChanged += DataRepository_PropertyChanged;
            // This subscription is removed in Dispose(bool).
            this.Timeline.PropertyChanged += TimelineOnPropertyChanged;
            IsEnabled = true;
        }

        private void MoveTrackUp()
        {
            this.Timeline.Tracks.MoveUp(this);
        }

        private void MoveTrackDown()
        {
            this.Timeline.Tracks.MoveDown(this);
        }

        public virtual void ScanPayload()
        {
            _dataRepository?.ScanPayload();
        }

        /// <summary>
        /// Always throws unless a derived track overrides it.
        /// </summary>
        public virtual void CreatePayload(Track.Entity.ITrackEntity entity, Track.Context.ISessionFileContext context,
            params object[] args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any exception from the scan is shown in an error dialog instead of escaping the command.
        /// </summary>
        private void ExecuteScanPayloadCommand()
        {
            try
            {
                ScanPayload();
            }
            catch (Exception e)
            {
                Shell.Api.Services.Services.SystemDialogService.ShowErrorDialog(e.Message);
            }
            
        }

        private void ExecuteCheckPayloadHashCommand()
        {
            var systemDialogService = Shell.Api.Services.Services.SystemDialogService;
            try
            {
                // On a mismatch the dialog offers a rescan. Its OK result calls the repository's
                // ScanPayload directly, not the overridable ScanPayload of this class.
                if (_dataRepository.CheckPayloadHash())
                {
                    systemDialogService.ShowInfoDialog("Checksum matches!");
                }
                else
                {
                    var dlg = systemDialogService.ShowErrorDialog("Checksum DO NOT match." +
                                                                  "\nYou can correct this error by rescanning all the payload data."
                                                                  , MessageBoxButton.OKCancel, "_Yes", "_No", "Rescan Data");
                    if (dlg.Result == ButtonResult.OK)
                        _dataRepository.ScanPayload();
                }
            }
            catch (Exception e)
            {
                systemDialogService.ShowErrorDialog(e.Message);
            }
        }

        protected virtual void OnDataRepositoryPropertyChanged(string propertyName)
        {
            // nameof yields only the member name, so these labels are the plain strings
            // "TrackInterval", "TrackName", "FileName" and "PayloadFileNotFound". This holds even
            // when _localTrackRepository is null.
            switch (propertyName)
            {
                case nameof(_dataRepository.TrackInterval):
                    RaisePropertyChanged(nameof(TrackInterval));
                    // While recording, the clock update is skipped; TimelineOnPropertyChanged
                    // sends it once IsRecording turns false.
                    if (Timeline.IsRecording) return;
                    Timeline.ClockService.UpdateTimeline(this);
                    break;
                case nameof(_dataRepository.TrackName):
                    RaisePropertyChanged(nameof(Name));
                    break;
                case nameof(_localTrackRepository.FileName):
                    RaisePropertyChanged(nameof(FileName));
                    // The new file is scanned only when the repository does not report its payload
                    // file as missing.
                    if (RepositoryHasError) return;
                    ScanPayload();
                    break;
                case nameof(_localTrackRepository.PayloadFileNotFound):
                    // Whichever flag state is read, RepositoryHasError is raised and ErrorMessage
                    // is set to the not-found text or cleared to null.
                    if (_dataRepository.PayloadFileNotFound)
                    {
                        RaisePropertyChanged(nameof(RepositoryHasError));
                        ErrorMessage = $"Payload file not found: {FileName}. Try changing the file path in the properties window.";
                    }

                    if (!_dataRepository.PayloadFileNotFound)
                    {
                        RaisePropertyChanged(nameof(RepositoryHasError));
                        ErrorMessage = null;
                    }
                    break;
            }
        }

        private void DataRepository_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handling runs through DispatcherHelper.Invoke rather than inline, so overrides of
            // OnDataRepositoryPropertyChanged run in that context.
            Wpf.Utils.DispatcherHelper.Invoke(() => OnDataRepositoryPropertyChanged(e.PropertyName));
        }

        private void TimelineOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Re-raises every property recorded for the flag that changed, so bindings read
                // them again under the new read-only rule from GetPropertyReadOnly.
                case nameof(Timeline.IsVirtual):
                    foreach (var propertyName in _isReadonlyWhenVirtualTrackProperties)
                    {
                        RaisePropertyChanged(propertyName);
                    }
                    break;
                case nameof(Timeline.IsPlaying):
                    foreach (var propertyName in _isReadonlyWhenPlayingProperties)
                    {
                        RaisePropertyChanged(propertyName);
                    }
                    break;
                case nameof(Timeline.IsRecording):
                    // Mirrors the skipped update in OnDataRepositoryPropertyChanged: once
                    // recording stops, the clock service gets this track's current state.
                    if (Timeline.IsRecording)
                        break;
                    Timeline.ClockService.UpdateTimeline(this);
                    break;
                default:
                    break;
            }
        }

        private void ExecuteDeleteTrackCommand()
        {
            // After Dispose the repository is null, so deleting does nothing. Otherwise the
            // repository removes the track before it leaves the timeline's collection.
            if (_dataRepository is null) return;
            _dataRepository.RemoveTrack();
            this.Timeline.Tracks.Remove(this);
        }

        public override string ToString()
        {
            // Returns null when there is no repository.
            return Name;
        }
        
        public virtual void OnDynamicPropertyCreated(IExtendedPropertyModel model)
        {
            // Attributes.Contains uses attribute equality, which compares type and fields. The
            // markers have no fields, so a fresh instance matches any applied one.
            if (model.PropertyDescriptor?.Attributes.Contains(new IsReadonlyWhenVirtualTrack()) == true) _isReadonlyWhenVirtualTrackProperties.Add(model.PropertyDescriptor.Name);
            if (model.PropertyDescriptor?.Attributes.Contains(new IsReadonlyWhenPlaying()) == true) _isReadonlyWhenPlayingProperties.Add(model.PropertyDescriptor.Name);
            UpdatePropertyModel(model);
        }

        public void OnDynamicPropertyChanged(IExtendedPropertyModel model, string propertyName)
        {
            // Only changes to the model's Value re-run the visibility rules.
            if (propertyName != nameof(IExtendedPropertyModel.Value)) return;
            UpdatePropertyModel(model);
        }
        
        public bool? GetPropertyReadOnly(IExtendedPropertyModel model, string propertyName)
        {
            // Returns true to force read-only; null makes no claim about any other property or
            // state.
            if (_isReadonlyWhenVirtualTrackProperties.Contains(propertyName) && Timeline.IsVirtual)
                return true;
            if (_isReadonlyWhenPlayingProperties.Contains(propertyName) && Timeline.IsPlaying)
                return true;
           
            return null;
        }


        public virtual void RegisterTimelineWithClockService()
        {
            // Does nothing when the timeline or its clock service is null.
            Timeline?.ClockService?.RegisterTimeline(this);
        }
        
        protected virtual void UpdatePropertyModel(IExtendedPropertyModel model)
        {
            // Each call affects only the model whose Name matches. Height is shown only when
            // CanResize is true, and FileName only when a local repository reports IsLocal.
            UpdateModelVisible(model, nameof(Height), CanResize);
            UpdateModelVisible(model, nameof(FileName), _localTrackRepository?.IsLocal ?? false);
        }

        protected static void UpdateModelVisible(IExtendedPropertyModel model, string propertyName, bool visible)
        {
            // Example: the "FileName" model of a track without a local repository gets IsVisible
            // false and is collapsed.
            if (model.Name != propertyName) return;
            model.IsVisible = visible;
            if (!visible)
                model.IsExpanded = false;
        }

        private void ExecuteSelectCommand()
        {
            // Selection hands this track to the properties service when one exists. An editable
            // label track also becomes the timeline's latest active label track.
            if (_propertiesService is not null) _propertiesService.SelectedObject = this;

            // Also set this track as the latest active label track
            if (this is IEditableLabelTrack editableLabelTrack)
            {
                Timeline.LatestActiveLabelTrack = editableLabelTrack;
            }
        }

        /// <summary>
        /// Read straight from the repository, so it requires that Dispose has not run.
        /// </summary>
        public bool FullPayloadScanNeeded => _dataRepository.FullPayloadScanNeeded;

        public virtual bool CanGenerateLabelTrack => false;

        // IDispose

        public virtual void Dispose()
        {
            // Do not change this code and make sure all the disposable logic is in Dispose(bool disposing)
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path does work. The handler is detached before the repository is
            // disposed, so the track receives no further notifications from it.
            if (!disposing) return;
            if (_dataRepository is not null)
                _dataRepository.PropertyChanged -= DataRepository_PropertyChanged;
            _dataRepository?.Dispose();
            _dataRepository = null;
            // A second Dispose call finds the repository already null and only repeats this
            // selection check and the timeline unsubscribe.
            if (_propertiesService.SelectedObject == this)
            {
                _propertiesService.SelectedObject = null;
            }
            if (Timeline != null) Timeline.PropertyChanged -= TimelineOnPropertyChanged;
        }
    }
}
