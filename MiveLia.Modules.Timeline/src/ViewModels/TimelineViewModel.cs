/*
 * Coordinates a timeline of tracks with a playback clock. It holds the visible viewport, the span
 * covered by all tracks and the play and record state, and exposes them as bindable properties and
 * Prism commands. Tracks come from the repository through LoadTracks or the add, insert and clone
 * methods, and the timeline service builds their view models. When a track enters or leaves the
 * collection, TrackCollectionChanged hooks or unhooks its visualizers, overview scroller and
 * property notifications. While playing, the clock moves the viewport through UpdateViewport, and
 * a viewport set from outside pauses playback and seeks the clock. Recording disables the tracks,
 * follows the growing end of the timeline and starts or stops live labeling with the active
 * predefined label.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.Properties;
using MiveLia.Modules.Timeline.Services;
using MiveLia.Modules.Timeline.ViewModels.Visualizers;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.UndoRedo;

using Brirotra;

namespace MiveLia.Modules.Timeline.ViewModels;

internal class
    TimelineViewModel : BindableBase, ITimelineViewModel, IDisposable, IRaisePropertyChanged
{
    #region Member Declarations

    readonly ISystemDialogService _dialogService;

    readonly IPreferencesService _preferencesService;

    /// <summary>
    /// Backing store for Viewport. It is recorded in UndoRedoContext, so viewport changes can be
    /// undone. LoadTracks replaces it after tracks are loaded.
    /// </summary>
    UndoableProperty<TimeInterval> _viewport;

    TimeInterval _selection;

    private TimeInterval _displayWindows;

    TimeSpan _mouseTime;
    TimelineMouseTool _mouseTool;

    /// <summary>
    /// Union of every track's interval, label tracks included; DataInterval below covers only
    /// non-label tracks.
    /// </summary>
    TimeInterval _timelineInterval;

    bool _isPlaying;

    bool _isRecording;

    bool _isDisposing;

    bool _isContainLabelTrack;

    bool _mediaSupportsRecording;

    double _speedRatio;

    bool _audioMuted;

    TrackCollection _trackCollection;
    TrackVisualizerCollection _visualizerCollection;
    private ILabel? _activeLabel;
    private bool _payloadModified;
    private bool _metaModified;
    private Guid _sessionId;
    private string? _directoryPath;
    private readonly ITimelineRepository _repository;
    private readonly ITimelineService _timelineService;
    /// <summary>
    /// Fraction of the viewport length removed by ZoomIn; ZoomOut passes its negative, so 0.1 gives
    /// 90% and 110% of the current length.
    /// </summary>
    private const double DefaultZoomFactor = 0.1;
    /// <summary>
    /// Pending request to start or stop live labeling. ExecuteActivatePredefinedLabel and
    /// IsRecording set it, and StartStopLiveLabeling consumes it on the next timeline growth.
    /// </summary>
    private bool _startStopLiveLabeling;
    /// <summary>
    /// The predefined label currently marked active; at most one is active, because activating
    /// another one clears the previous one.
    /// </summary>
    private TimelinePredefinedLabel? _activePredefinedLabel;
    private bool _timelineBusy;
    private TimeInterval _dataInterval;
    private string? _timelineErrorMessage;
    #endregion

    #region Properties

    /// <summary>
    /// Viewport setter clamps the value before storing it. The length is kept between 200
    /// microseconds and 5 days, and Begin between -5 and +5 days. For example, a 100 µs window
    /// becomes 200 µs, and a Begin of 6 days becomes 5 days.
    /// </summary>
    public TimeInterval Viewport
    {
        get => _viewport.GetValue();
        set
        {
            var viewport = value;
            var minLength = TimeSpan.FromMicroseconds(200);
            var maxTime = TimeSpan.FromDays(5);

            if (viewport.Length <= minLength)
                viewport = viewport with { Length = minLength };
            else if (viewport.Length >= maxTime)
                viewport = viewport with { Length = maxTime };

            if (viewport.Begin < -maxTime)
                viewport = viewport with { Begin = -maxTime };
            else if (viewport.Begin > maxTime)
                viewport = viewport with { Begin = maxTime };

            // When SetValue returns false, nothing further happens, so the clock is neither paused
            // nor sought.
            if (!_viewport.SetValue(viewport))
                return;

            // A viewport set from outside always pauses playback before the clock is moved to the
            // new Begin.
            if (IsPlaying)
                IsPlaying = false;

            ClockService.Seek(Viewport.Begin.TotalSeconds);

            // Live sessions are capped at 300 seconds of viewport time unless experimental
            // features are on. Past that point, recording is toggled off and a warning is shown.
            if (!_preferencesService.ExperimentalFeaturesEnabled && IsRecording && Viewport.Begin.TotalSeconds > 300)
            {
                ExecuteToggleRecordCommand();
                _dialogService.ShowWarningDialog("Max recording time for live sessions are 5 minutes.", MessageBoxButton.OK);
            }
        }
    }

    public TimeInterval TimelineInterval
    {
        get => _timelineInterval;
        private set
        {
            // Invalid intervals are stored but trigger no clock or viewport work.
            if (!SetProperty(ref _timelineInterval, value) || TimelineInterval == TimeInterval.Invalid)
                return;

            // While recording, the clock duration is left alone; it is set again when recording
            // stops, in the IsRecording setter.
            if (!IsRecording)
                ClockService.SetDuration(TimelineInterval.Length);

            if (IsRecording)
            {
                // During recording, the viewport jumps to the new end of the timeline, which also
                // runs the 300-second check in the Viewport setter. Then any pending live-labeling
                // start or stop is applied at the new end.
                Viewport = new TimeInterval(TimelineInterval.End.TotalSeconds, Viewport.Length.TotalSeconds);
                StartStopLiveLabeling(value);
            }
        }
    }

    public TimeInterval DataInterval
    {
        get => _dataInterval;
        private set => SetProperty(ref _dataInterval, value);
    }

    public TimeSpan MouseTime
    {
        get => _mouseTime;
        set => SetProperty(ref _mouseTime, value);
    }

    public TimelineMouseTool MouseTool
    {
        get => _mouseTool;
        set => SetProperty(ref _mouseTool, value);
    }

    public ILabel? ActiveLabel
    {
        get => _activeLabel;
        set => SetProperty(ref _activeLabel, value);
    }

    public TimeInterval Selection
    {
        get => _selection;
        set => SetProperty(ref _selection, value);
    }

    public TimeInterval DisplayWindows
    {
        get => _displayWindows;
        set => SetProperty(ref _displayWindows, value);
    }

    public double SpeedRatio
    {
        get => _speedRatio;
        // Each change is forwarded to the clock through the SetProperty callback; an unchanged
        // value does not call the clock.
        set => SetProperty(ref _speedRatio, value, () => ClockService.SetSpeedRatio(SpeedRatio));
    }

    public bool IsPlaying
    {
        get => _isPlaying;
        private set
        {
            // Guarding on equality keeps the clock from being started or paused twice. The clock
            // call comes before SetProperty, so observers of IsPlaying see the flag only after the
            // clock has changed state.
            if (value == _isPlaying)
                return;

            if (value)
                ClockService.StartClock();
            else
                ClockService.PauseClock();

            SetProperty(ref _isPlaying, value);
        }
    }

    public bool IsRecording
    {
        get => _isRecording;
        private set
        {
            // Only a real change of the flag runs the start or stop work below.
            if (!SetProperty(ref _isRecording, value))
                return;

            // On stop, live labeling ends at the current viewport begin, every track is enabled
            // again, the clock gets the full timeline duration and the playhead returns to zero.
            if (!value)
            {
                var stopTime = Viewport.Begin.TotalSeconds;
                LiveLabelingTrack?.StopLiveLabeling(stopTime);
                foreach (var track in Tracks)
                    track.IsEnabled = true;
                ClockService.SetDuration(TimelineInterval.Length);
                ClockService.Seek(TimeSpan.Zero.TotalSeconds);
                return;
            }

            // On start with an active predefined label, live labeling is requested and applied
            // right away at TimeInterval.Zero's end.
            if (_activePredefinedLabel is not null)
            {
                _startStopLiveLabeling = true;
                StartStopLiveLabeling(TimeInterval.Zero);
            }
        }
    }

    public bool IsDisposing => _isDisposing;

    public bool IsContainLabelTrack
    {
        get => _isContainLabelTrack;
        set => SetProperty(ref _isContainLabelTrack, value);
    }

    public bool MediaSupportsRecording
    {
        get => _mediaSupportsRecording;
        set => SetProperty(ref _mediaSupportsRecording, value);
    }

    public bool AudioMuted
    {
        get => _audioMuted;
        set => SetProperty(ref _audioMuted, value);
    }

    public ITrackList Tracks => _trackCollection;

    /// <summary>
    /// Subscriptions go straight to the inner TrackCollection, so handlers see the same events as
    /// TrackCollectionChanged.
    /// </summary>
    public event NotifyCollectionChangedEventHandler? TracksCollectionChanged
    {
        add => _trackCollection.CollectionChanged += value;
        remove => _trackCollection.CollectionChanged -= value;
    }

    public ITrackVisualizerList Visualizers => _visualizerCollection;

    public ObservableCollection<ITrackOverview> OverviewScrollers { get; }

    public ObservableCollection<TimelinePredefinedLabel> PredefinedLabels { get; }

    /// <summary>
    /// Kept current through OnLabelsChanged, which raises the change notification whenever
    /// PredefinedLabels changes.
    /// </summary>
    public bool HasLabels => PredefinedLabels.Count > 0;

    public TimeVisualizerViewModel TimeDisplay { get; }

    public IUndoRedoContext UndoRedoContext { get; }

    /// <summary>
    /// True when the repository is a virtual timeline repository; CloneTrack, GenerateLabelTrack
    /// and Commit do nothing unless it is a session file repository.
    /// </summary>
    public bool IsVirtual => _repository is IVirtualTimelineRepository;

    public string? DirectoryPath
    {
        get => _directoryPath;
        set => SetProperty(ref _directoryPath, value);
    }

    public bool PayloadModified
    {
        get => _payloadModified;
        private set => SetProperty(ref _payloadModified, value);
    }

    public bool MetaModified
    {
        get => _metaModified;
        set => SetProperty(ref _metaModified, value);
    }

    public Guid Id
    {
        get => _sessionId;
        set => SetProperty(ref _sessionId, value);
    }

    public IClockService ClockService { get; }

    public IEditableLabelTrack? LatestActiveLabelTrack { get; set; }

    public IEditableLabelTrack? LiveLabelingTrack { get; set; }

    public bool TimelineBusy
    {
        get => _timelineBusy;
        set => SetProperty(ref _timelineBusy, value);
    }

    public string? TimelineErrorMessage
    {
        get => _timelineErrorMessage;
        set => SetProperty(ref _timelineErrorMessage, value);
    }

    /// <summary>
    /// Raised by the fit-height command. The view model does not track the value range itself, so
    /// listeners do the Y-axis work.
    /// </summary>
    public event EventHandler? ZoomShowAllYAxis;

    /// <summary>
    /// Start and stop are raised before IsRecording changes, so handlers still see the previous
    /// recording state.
    /// </summary>
    public event EventHandler? StartRecording;

    public event EventHandler? StopRecording;

    #endregion

    #region Commands

    public ICommand PlayCommand { get; }

    public ICommand TogglePlayCommand { get; }

    public ICommand RecordCommand { get; }

    public ICommand ToggleRecordCommand { get; }

    public ICommand StopCommand { get; }

    public ICommand GotoNextCommand { get; }

    public ICommand GotoPreviousCommand { get; }

    public ICommand GotoStartCommand { get; }

    public ICommand GotoEndCommand { get; }

    public ICommand ToggleMuteCommand { get; }

    public ICommand ToggleMouseSelectCommand { get; }

    public ICommand ToggleMousePanCommand { get; }

    public ICommand ToggleMouseZoomRectangleCommand { get; }

    public ICommand ZoomInCommand { get; }

    public ICommand ZoomOutCommand { get; }

    public ICommand ZoomFitWidthCommand { get; }

    public ICommand ZoomFitHeightCommand { get; }

    public ICommand AddTrackCommand { get; }

    public ICommand ActivatePredefinedLabelCommand { get; }

    [Obfuscation(Exclude = true)]
    public ICommand CreatePredefinedLabelCommand { get; }

    #endregion

    #region Constructors

    /// <summary>
    /// Sets up one clock and one undo context per timeline, a 0–5 s starting viewport, the time
    /// display as the first visualizer, and all commands. The handlers are wired last.
    /// </summary>
    public TimelineViewModel([DisallowNull] ITimelineRepository repository, [DisallowNull] ISystemDialogService dialogService, [DisallowNull] IPreferencesService preferencesService)
    {
        _repository = repository;
        _dialogService = dialogService;
        _preferencesService = preferencesService;
        _timelineService = Api.Services.TimelineService;
        ClockService = new ClockService();
        UndoRedoContext = new UndoRedoContext();
        // Assigned to the field directly, so the clock's SetSpeedRatio is not called during
        // construction.
        _speedRatio = 1;

        var initViewport = TimeInterval.BeginEnd(0, 5);
        _viewport = new(this, UndoRedoContext, "Viewport", ("Viewport changed", ActionType.Merge), initViewport);

        TimeDisplay = new TimeVisualizerViewModel(this);
        _visualizerCollection = new TrackVisualizerCollection { TimeDisplay };
        OverviewScrollers = new ObservableCollection<ITrackOverview>();
        PredefinedLabels = new ObservableCollection<TimelinePredefinedLabel>();
        _trackCollection = new TrackCollection();

        // ObservesProperty makes Prism re-query CanExecute when any listed property raises a
        // change. Each list must cover every property the matching CanExecute method reads, or
        // buttons can stay stale.
        PlayCommand = new DelegateCommand(ExecutePlayCommand, CanExecutePlayCommand).ObservesProperty(() => IsPlaying)
                                                                                    .ObservesProperty(() => IsRecording)
                                                                                    .ObservesProperty(() => TimelineInterval)
                                                                                    .ObservesProperty(() => TimelineBusy);

        TogglePlayCommand = new DelegateCommand(ExecuteTogglePlayCommand, CanExecuteTogglePlayCommand).ObservesProperty(() => IsPlaying)
                                                                                    .ObservesProperty(() => IsRecording)
                                                                                    .ObservesProperty(() => TimelineInterval)
                                                                                    .ObservesProperty(() => TimelineBusy);

        StopCommand = new DelegateCommand(ExecuteStopCommand, CanExecuteStopCommand).ObservesProperty(() => IsPlaying)
                                                                                    .ObservesProperty(() => IsRecording);

        RecordCommand = new DelegateCommand(ExecuteRecordCommand, CanExecuteRecordCommand).ObservesProperty(() => IsPlaying)
                                                                                          .ObservesProperty(() => IsRecording)
                                                                                          .ObservesProperty(() => MediaSupportsRecording)
                                                                                          .ObservesProperty(() => TimelineBusy);

        ToggleRecordCommand = new DelegateCommand(ExecuteToggleRecordCommand, CanExecuteToggleRecordCommand)
                                .ObservesProperty(() => IsPlaying)
                                .ObservesProperty(() => IsRecording)
                                .ObservesProperty(() => MediaSupportsRecording)
                                .ObservesProperty(() => TimelineBusy);

        GotoNextCommand = new DelegateCommand(ExecuteGotoNext, CanExecuteGotoNext)
                                .ObservesProperty(() => IsPlaying)
                                .ObservesProperty(() => IsRecording)
                                .ObservesProperty(() => TimelineInterval)
                                .ObservesProperty(() => IsContainLabelTrack);

        GotoPreviousCommand = new DelegateCommand(ExecuteGotoPrevious, CanExecuteGotoPrevious)
                                    .ObservesProperty(() => IsPlaying)
                                    .ObservesProperty(() => IsRecording)
                                    .ObservesProperty(() => TimelineInterval)
                                    .ObservesProperty(() => IsContainLabelTrack);

        GotoStartCommand = new DelegateCommand(ExecuteGotoStart, CanExecuteGotoStart)
                                .ObservesProperty(() => IsPlaying)
                                .ObservesProperty(() => IsRecording)
                                .ObservesProperty(() => Viewport)
                                .ObservesProperty(() => TimelineInterval);

        GotoEndCommand = new DelegateCommand(ExecuteGotoEnd, CanExecuteGotoEnd)
                                .ObservesProperty(() => IsPlaying)
                                .ObservesProperty(() => IsRecording)
                                .ObservesProperty(() => Viewport)
                                .ObservesProperty(() => TimelineInterval);

        ToggleMuteCommand = new DelegateCommand(ExecuteToggleMuteCommand, CanExecuteToggleMuteCommand)
                                                                        .ObservesProperty(() => IsRecording);

        // The mouse-tool and zoom commands reuse CanExecutePlayCommand, so they are disabled while
        // playing, recording, busy or with an empty timeline. They observe only IsPlaying and
        // IsRecording.
        ToggleMousePanCommand = new DelegateCommand(ExecuteToggleMousePanCommand, CanExecutePlayCommand)
                                    .ObservesProperty(() => IsPlaying)
                                    .ObservesProperty(() => IsRecording);

        ToggleMouseSelectCommand = new DelegateCommand(ExecuteToggleMouseSelectCommand, CanExecutePlayCommand)
                                        .ObservesProperty(() => IsPlaying)
                                        .ObservesProperty(() => IsRecording);

        ToggleMouseZoomRectangleCommand = new DelegateCommand(
                                        ExecuteToggleMouseZoomRectangleCommand, CanExecutePlayCommand)
                                                                            .ObservesProperty(() => IsPlaying)
                                                                            .ObservesProperty(() => IsRecording);

        // Zooming at Viewport.Begin keeps the left edge fixed, because the offset term in ZoomAt
        // becomes zero.
        ZoomInCommand = new DelegateCommand(() => ZoomIn(Viewport.Begin), CanExecutePlayCommand)
                            .ObservesProperty(() => IsPlaying)
                            .ObservesProperty(() => IsRecording);

        ZoomOutCommand = new DelegateCommand(() => ZoomOut(Viewport.Begin), CanExecutePlayCommand)
                            .ObservesProperty(() => IsPlaying)
                            .ObservesProperty(() => IsRecording);

        ZoomFitWidthCommand = new DelegateCommand(ZoomShowAllTimeAxis, CanExecutePlayCommand)
                            .ObservesProperty(() => IsPlaying)
                            .ObservesProperty(() => IsRecording);

        ZoomFitHeightCommand = new DelegateCommand(ExecuteZoomShowAllYAxis, CanExecutePlayCommand)
                            .ObservesProperty(() => IsPlaying)
                            .ObservesProperty(() => IsRecording);

        AddTrackCommand = new DelegateCommand(ExecuteAddTrackCommand, CanExecuteAddTrackCommand)
                             .ObservesProperty(() => IsPlaying)
                             .ObservesProperty(() => IsRecording);

        // Only Selection is observed; the command has no CanExecute, and
        // ExecuteCreatePredefinedLabel checks the selection itself.
        CreatePredefinedLabelCommand = new DelegateCommand<ITrackViewModel>(ExecuteCreatePredefinedLabel)
                                        .ObservesProperty(() => Selection);

        ActivatePredefinedLabelCommand = new DelegateCommand<TimelinePredefinedLabel>(
                                                ExecuteActivatePredefinedLabel);

        // Handlers are attached after every collection and command exists, because
        // TrackCollectionChanged and UpdateViewport use them.
        _trackCollection.CollectionChanged += TrackCollectionChanged;

        ClockService.CurrentTimeInvalidated += UpdateViewport;
        ClockService.ClockCompleted += OnClockCompleted;

        PredefinedLabels.CollectionChanged += OnLabelsChanged;
    }

    #endregion

    #region Track Handling

    /// <summary>
    /// Creates the track in the repository first and then wraps it through the ITrackRepository
    /// overload, which adds it to Tracks.
    /// </summary>
    public ITrackViewModel? AddNewTrack([DisallowNull] string name
                            , [DisallowNull] string fileName
                            , [DisallowNull] string payloadStreamFormat
                            , TimeCodedType timeCoded
                            , Shape shape
                            , double? frequency = null)
    {
        var newTrackRepo = _repository.AddNewTrack(name, fileName, payloadStreamFormat, timeCoded, shape, frequency);
        return AddNewTrack(newTrackRepo);
    }

    /// <summary>
    /// The replacement is inserted at the old track's index after the old track's delete command
    /// has run, so it takes over the same position.
    /// </summary>
    public ITrackViewModel? ReplaceTrack([DisallowNull] ITrackViewModel trackToReplace
                            , [DisallowNull] string name
                            , [DisallowNull] string fileName
                            , [DisallowNull] string payloadStreamFormat
                            , TimeCodedType timeCoded
                            , Shape shape
                            , double? frequency = null)
    {
        var index = Tracks.IndexOf(trackToReplace);

        var newTrackRepo = _repository.AddNewTrack(name, fileName, payloadStreamFormat, timeCoded, shape, frequency);

        if (index < 0 || index >= Tracks.Count)
            return null;

        trackToReplace.DeleteTrackCommand.Execute(null);

        return InsertNewTrack(index, newTrackRepo);
    }

    /// <summary>
    /// Inserting into Tracks raises TrackCollectionChanged, which registers the visualizers and
    /// scroller and recomputes the timeline range.
    /// </summary>
    public ITrackViewModel? InsertNewTrack(int index, [DisallowNull] ITrackRepository source)
    {
        var newTrack = _timelineService.CreateTrack(this, source);
        Tracks.Insert(index, newTrack);
        MetaModified = true;
        return newTrack;
    }

    public ITrackViewModel? AddNewTrack([DisallowNull] ITrackRepository source)
    {
        var newTrack = _timelineService.CreateTrack(this, source);
        Tracks.Add(newTrack);
        MetaModified = true;
        return newTrack;
    }

    /// <summary>
    /// Returns null unless the repository supports session files. The clone gets a SortOrder equal
    /// to the track count before it is added, which sorts it last.
    /// </summary>
    public ITrackViewModel? CloneTrack(
        [DisallowNull] string sourceTrackFileName
        , [DisallowNull] string targetTrackName
        , [DisallowNull] string targetTrackFileName
        , TimeCodedType timeCoded
        , Shape shape
        , double? frequency = null)
    {
        if (_repository is not ISessionFileRepository sessionRepo)
            return null;

        var clonedTrackRepo = sessionRepo.CloneTrack(sourceTrackFileName, targetTrackName, targetTrackFileName, timeCoded, shape, frequency);

        var clonedTrack = _timelineService.CreateTrack(this, clonedTrackRepo);
        clonedTrack.SortOrder = Tracks.Count;
        Tracks.Add(clonedTrack);

        return clonedTrack;
    }

    /// <summary>
    /// The new label track is named after the source track with a "_label" suffix, uses the
    /// labelcsv format and begin/duration timestamps, and is appended to Tracks.
    /// </summary>
    public ITrackViewModel? GenerateLabelTrack(ITrackViewModel sourceTrack, CreationMethods creationMethod, double threshold, ConfidenceDisplays selectedDisplay)
    {
        if (_repository is not ISessionFileRepository sessionRepo)
            return null;

        var newLabelTrackModel = sessionRepo.AddNewTrack(sourceTrack.Name + "_label", sourceTrack.Name + "_label.label", "labelcsv", TimeCodedType.TimestampBeginDuration, new Shape(1));

        var newTrackViewModel = _timelineService.CreateTrack(this, newLabelTrackModel);
        Tracks.Add(newTrackViewModel);
        MetaModified = true;
        return newTrackViewModel;
    }

    /// <summary>
    /// Builds view models for every repository track, scanning payloads that need a full scan
    /// before each track is added. Then it replaces the undoable viewport with a 5-second window at
    /// the timeline begin.
    /// </summary>
    public void LoadTracks()
    {
        foreach (var trackRepo in _repository.Tracks)
        {
            var trackViewModel = CreateTrackViewModelFromModel(trackRepo);
            if (trackViewModel is null)
                return;

            if (trackRepo.FullPayloadScanNeeded)
                trackViewModel.ScanPayload();

            Tracks.Add(trackViewModel);
        }

        var initViewport = new TimeInterval(TimelineInterval.Begin, TimeSpan.FromSeconds(5));
        _viewport = new(this, UndoRedoContext, "Viewport", ("Viewport changed", ActionType.Merge), initViewport);
    }

    /// <summary>
    /// Any failure while creating the track, including a null result, is shown in an error dialog
    /// and turns into a null return instead of propagating.
    /// </summary>
    private ITrackViewModel? CreateTrackViewModelFromModel(ITrackRepository trackRepo)
    {
        try
        {
            var trackViewModel = _timelineService.CreateTrack(this, trackRepo);
            if (trackViewModel is null)
                throw new Exception("No matching view found for track " + trackRepo.TrackName + ".");

            return trackViewModel;
        }
        catch (Exception e)
        {
            ContainerLocator.Container.Resolve<ISystemDialogService>().ShowErrorDialog(e.Message, MessageBoxButton.OK);
        }

        return null;
    }

    /// <summary>
    /// When the clock reaches its end, playback stops through IsPlaying, which also pauses the
    /// clock.
    /// </summary>
    private void OnClockCompleted(object? sender, EventArgs e)
    {
        IsPlaying = false;
    }

    /// <summary>
    /// Clock ticks write Begin straight into the undoable value, bypassing the Viewport setter.
    /// That way the clamps are skipped, playback is not paused and the clock is not sought back to
    /// itself.
    /// </summary>
    private void UpdateViewport(object? sender, TimeSpan e)
    {
        var viewport = _viewport.GetValue();
        viewport = viewport with { Begin = e };
        _viewport.SetValue(viewport);
    }

    #endregion

    #region Zoom commands

    /// <summary>
    /// Keeps the visualizers, overview scrollers and track subscriptions in step with Tracks. The
    /// Add, Remove and Replace cases fall through to the shared Move/Reset block, which re-sorts
    /// the scrollers, recomputes the ranges and refreshes the modified and label flags.
    /// </summary>
    private void TrackCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:

                foreach (var track in e.NewItems)
                {
                    // Each added track's visualizers join the shared collection, and the sorted
                    // view is refreshed so they appear in track order.
                    _visualizerCollection.AddRange(((ITrackViewModel)track).Visualizers);

                    if (((ITrackViewModel)track).OverviewScroller is not null)
                    {
                        OverviewScrollers.Add(((ITrackViewModel)track).OverviewScroller);
                    }

                    ((ITrackViewModel)track).PropertyChanged += TrackPropertyChanged;

                    _visualizerCollection.Sorted.Refresh();
                }

                goto case NotifyCollectionChangedAction.Move;
            case NotifyCollectionChangedAction.Remove:

                // Removed tracks are unsubscribed, their scroller and visualizers are dropped,
                // they are detached from the clock and then disposed, so they must not be used
                // after removal.
                foreach (var track in e.OldItems)
                {
                    ((ITrackViewModel)track).PropertyChanged -= TrackPropertyChanged;

                    if (((ITrackViewModel)track).OverviewScroller is not null)
                    {
                        OverviewScrollers.Remove(((ITrackViewModel)track).OverviewScroller);
                    }

                    foreach (var visualizer in ((ITrackViewModel)track).Visualizers)
                    {
                        Visualizers.Remove(visualizer);
                    }

                    ClockService.RemoveTimeline((ITrackViewModel)track);

                    ((IDisposable)track).Dispose();
                    // Removing any track marks the session metadata as modified.
                    MetaModified = true;
                }

                goto case NotifyCollectionChangedAction.Move;
            // A replacement adds the new items before cleaning up the old ones, in the same way as
            // the Add and Remove cases.
            case NotifyCollectionChangedAction.Replace:
                foreach (var track in e.NewItems)
                {
                    _visualizerCollection.AddRange(((ITrackViewModel)track).Visualizers);

                    if (((ITrackViewModel)track).OverviewScroller is not null)
                    {
                        OverviewScrollers.Add(((ITrackViewModel)track).OverviewScroller);
                    }

                    ((ITrackViewModel)track).PropertyChanged += TrackPropertyChanged;
                }

                foreach (var track in e.OldItems)
                {
                    ((ITrackViewModel)track).PropertyChanged -= TrackPropertyChanged;

                    if (((ITrackViewModel)track).OverviewScroller is not null)
                    {
                        OverviewScrollers.Remove(((ITrackViewModel)track).OverviewScroller);
                    }

                    foreach (var visualizer in ((ITrackViewModel)track).Visualizers)
                    {
                        _visualizerCollection.Remove(visualizer);
                    }

                    ClockService.RemoveTimeline((ITrackViewModel)track);

                    ((IDisposable)track).Dispose();
                }

                goto case NotifyCollectionChangedAction.Move;
            case NotifyCollectionChangedAction.Move:
            case NotifyCollectionChangedAction.Reset:
                SortOverviewScrollers();

                UpdateDataAndTimelineRange();

                // Only events that carry old items, such as removals and replacements, re-check
                // the viewport. If its Begin now falls outside the shrunken timeline, it snaps to
                // a 5-second window at the nearer edge.
                if (e.OldItems?.Count > 0)
                {
                    if (Viewport.Begin < TimelineInterval.Begin)
                        Viewport = new TimeInterval(TimelineInterval.Begin, TimeSpan.FromSeconds(5));
                    else if (Viewport.Begin > TimelineInterval.End)
                        Viewport = new TimeInterval(TimelineInterval.End, TimeSpan.FromSeconds(5));
                }

                // Metadata stays modified once set here, while payload modification is recomputed
                // purely from the current tracks.
                MetaModified = MetaModified || Tracks.Any(x => x.MetaModified);
                PayloadModified = Tracks.Any(x => x.PayloadModified);

                // Feeds CanExecute of the next and previous label commands.
                IsContainLabelTrack = Tracks.OfType<ILabelTrack>().Any();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Reacts to changes inside a track: interval changes rebuild both ranges as unions, and
    /// sort-order changes re-sort the scrollers and visualizers.
    /// </summary>
    private void TrackPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ITrackViewModel.TrackInterval):
                // The timeline interval is the union of all track intervals, folded from
                // default(TimeInterval); DataInterval below uses the same fold but skips label
                // tracks.
                TimelineInterval = Tracks.Select(x => x.TrackInterval).Aggregate(default(TimeInterval), (x, y) => x.Union(y));

                DataInterval = Tracks.Where(x => x is not ILabelTrack)
                                     .Select(x => x.TrackInterval).Aggregate(default(TimeInterval), (x, y) => x.Union(y));
                break;
            case nameof(ITrackViewModel.MetaModified):
                // Unlike the collection-change path, this recomputes MetaModified only from the
                // tracks.
                MetaModified = Tracks.Any(x => x.MetaModified);
                break;
            case nameof(ITrackViewModel.PayloadModified):
                PayloadModified = Tracks.Any(x => x.PayloadModified);
                break;
            case nameof(ITrackViewModel.SortOrder):
                SortOverviewScrollers();

                _visualizerCollection.Sorted.Refresh();
                break;
        }
    }

    private void UpdateDataAndTimelineRange()
    {
        UpdateTimelineRange();
        UpdateDataRange();
    }

    /// <summary>
    /// Finds the earliest begin and latest end in seconds across the tracks. For intervals [2,10]
    /// and [5,12] the result is (2,12). An empty list returns (MaxValue, MinValue), so min exceeds
    /// max.
    /// </summary>
    private static (double min, double max) GetRangeMinMax(IList<ITrackViewModel> tracks)
    {
        double min = double.MaxValue;
        double max = double.MinValue;

        foreach (var ti in tracks.Select(x => x.TrackInterval))
        {
            var begin = ti.Begin.TotalSeconds;

            if (min > begin)
                min = begin;

            var end = ti.End.TotalSeconds;

            if (max < end)
                max = end;
        }

        return (min, max);
    }

    private void UpdateDataRange()
    {
        (var min, var max) = GetRangeMinMax(Tracks.Where(x => x is not ILabelTrack)
                                                  .ToList());

        // The min <= max check leaves DataInterval unchanged when there are no non-label tracks.
        if (min <= max)
        {
            DataInterval = TimeInterval.BeginEnd(min, max);
        }
    }

    private void UpdateTimelineRange()
    {
        (var min, var max) = GetRangeMinMax(Tracks);

        // With no tracks, min exceeds max and TimelineInterval keeps its previous value.
        if (min <= max)
        {
            TimelineInterval = TimeInterval.BeginEnd(min, max);
        }
    }

    /// <summary>
    /// Copies each track's SortOrder into its overview scroller's DisplayIndex, for scrollers that
    /// support a display index.
    /// </summary>
    private void SortOverviewScrollers()
    {
        for (int i = 0; i < Tracks.Count; i++)
        {
            ITrackViewModel track = Tracks[i];
            ITrackOverview? scroller = track.OverviewScroller;
            if (scroller is not null && scroller.HasDisplayIndex)
            {
                track.OverviewScroller.DisplayIndex = track.SortOrder;
            }
        }
    }

    private bool CanExecuteToggleMuteCommand()
    {
        return !IsRecording;
    }

    private void ExecuteToggleMuteCommand()
    {
        AudioMuted = !AudioMuted;
    }

    /// <summary>
    /// End is reachable only when idle, not already at the end and the timeline has a positive
    /// length; ExecuteGotoEnd re-checks this, because commands can be invoked directly.
    /// </summary>
    private bool CanExecuteGotoEnd()
    {
        return !IsPlaying &&
               !IsRecording &&
               Viewport.Begin != TimelineInterval.End &&
               TimelineInterval.Length > TimeSpan.Zero;
    }

    private void ExecuteGotoEnd()
    {
        if (!CanExecuteGotoEnd())
            return;

        // The viewport length is kept; only Begin moves, and the Viewport setter seeks the clock
        // there.
        Viewport = new TimeInterval(TimelineInterval.End, Viewport.Length);
    }

    private bool CanExecuteGotoStart()
    {
        return !IsPlaying &&
               !IsRecording &&
               Viewport.Begin != TimelineInterval.Begin &&
               TimelineInterval.Length > TimeSpan.Zero;
    }

    private void ExecuteGotoStart()
    {
        if (!CanExecuteGotoStart())
            return;

        Viewport = new TimeInterval(TimelineInterval.Begin, Viewport.Length);
    }

    /// <summary>
    /// Label navigation also needs at least one label track, which TrackCollectionChanged tracks in
    /// IsContainLabelTrack.
    /// </summary>
    private bool CanExecuteGotoPrevious()
    {
        return !IsPlaying &&
               !IsRecording &&
               TimelineInterval.Length > TimeSpan.Zero &&
               IsContainLabelTrack;
    }

    private void ExecuteGotoPrevious()
    {
        if (!CanExecuteGotoPrevious())
            return;

        GotoNextPreviousLabel(Direction.Backward);
    }

    private bool CanExecuteGotoNext()
    {
        return !IsPlaying &&
               !IsRecording &&
               TimelineInterval.Length > TimeSpan.Zero &&
               IsContainLabelTrack;
    }

    private void ExecuteGotoNext()
    {
        if (!CanExecuteGotoNext())
            return;

        GotoNextPreviousLabel(Direction.Forward);
    }

    /// <summary>
    /// Scans the labels of visible label tracks for the nearest one past the current Begin in the
    /// given direction. It makes that label active and moves the viewport Begin onto it.
    /// </summary>
    void GotoNextPreviousLabel(Direction dir)
    {
        var labelList = Tracks.OfType<ILabelTrack>()
                .Where(x => x.Visible)
                .Select(x => x.Labels)
                .SelectMany(x => x)
                .ToList();

        // Distances are measured from the viewport Begin, in seconds, matching the label Start and
        // End values.
        var committedX = Viewport.Begin.TotalSeconds;
        var closestLabelDistance = double.MaxValue;

        ILabel? newChosenLabel = null;

        foreach (var label in labelList)
        {
            switch (Settings.Default.NextPreviousLabelBehavior)
            {
                case NextPreviousLabelBehavior.MoveToLabelBeginning:
                {
                    // The int value of dir scales each offset, so only labels ahead in the travel
                    // direction score above the 1e-06 threshold, and a label exactly at Begin is
                    // skipped. With a dir value of 1, Begin 10 and label starts 8, 12 and 15, the
                    // offsets are -2, 2 and 5, and 12 is chosen.
                    var dist = (label.Start - committedX) * (int)dir;
                    if (dist > 1e-06 && dist < closestLabelDistance)
                    {
                        closestLabelDistance = dist;
                        newChosenLabel = label;
                    }
                    break;
                }
                case NextPreviousLabelBehavior.MoveToLabelBeginningOrEnd:
                {
                    // This mode considers both edges of each label and takes whichever single edge
                    // is nearest, so it can stop at a label's end before the next label's start.
                    var dist = (label.End - committedX) * (int)dir;
                    if (dist > 1e-06 && dist < closestLabelDistance)
                    {
                        closestLabelDistance = dist;
                        newChosenLabel = label;
                    }
                    var start = (label.Start - committedX) * (int)dir;
                    if (start > 1e-06 && start < closestLabelDistance)
                    {
                        closestLabelDistance = start;
                        newChosenLabel = label;
                    }
                    break;
                }
            }
        }

        if (newChosenLabel is not null)
        {
            ActiveLabel = newChosenLabel;
            var startX = Viewport.Begin.TotalSeconds;
            // Multiplying back by the dir value turns the positive distance into the target time
            // again when that value is 1 or -1.
            var newX = startX + closestLabelDistance * (int)dir;

            Viewport = new TimeInterval(newX, Viewport.Length.TotalSeconds);
        }
    }

    private bool CanExecuteStopCommand()
    {
        return IsPlaying || IsRecording;
    }

    /// <summary>
    /// StopRecording is raised while IsRecording is still true, so handlers can finish the capture
    /// before the IsRecording setter resets the clock and re-enables tracks.
    /// </summary>
    private void ExecuteStopCommand()
    {
        if (IsRecording)
            StopRecording?.Invoke(this, EventArgs.Empty);

        IsPlaying = false;
        IsRecording = false;
    }

    /// <summary>
    /// Playback needs an idle, non-busy timeline with positive length.
    /// </summary>
    private bool CanExecutePlayCommand()
    {
        return !IsPlaying &&
               !IsRecording &&
               !TimelineBusy &&
               TimelineInterval.Length > TimeSpan.Zero;
    }

    private void ExecutePlayCommand()
    {
        IsPlaying = true;
    }

    /// <summary>
    /// Toggling is always allowed while playing, so playback can be paused, except while the
    /// timeline is busy.
    /// </summary>
    private bool CanExecuteTogglePlayCommand()
    {
        return !TimelineBusy &&
               (IsPlaying || (!IsRecording && TimelineInterval.Length > TimeSpan.Zero));
    }

    private void ExecuteTogglePlayCommand()
    {
        IsPlaying = !IsPlaying;
    }

    /// <summary>
    /// Recording needs media support and must not start over playback or an existing recording.
    /// </summary>
    private bool CanExecuteRecordCommand()
    {
        return !IsPlaying &&
               !IsRecording &&
               MediaSupportsRecording &&
               !TimelineBusy;
    }

    /// <summary>
    /// Marks the session dirty and raises StartRecording before the flag flips, so the IsRecording
    /// setter can start live labeling for an active predefined label.
    /// </summary>
    private void ExecuteRecordCommand()
    {
        StartRecording?.Invoke(this, EventArgs.Empty);
        MetaModified = true;
        PayloadModified = true;
        IsRecording = true;
    }

    /// <summary>
    /// Unlike RecordCommand, this stays enabled while recording, so the same command can stop the
    /// recording.
    /// </summary>
    private bool CanExecuteToggleRecordCommand()
    {
        return !IsPlaying &&
               MediaSupportsRecording &&
               !TimelineBusy;
    }

    private void ExecuteToggleRecordCommand()
    {
        // The event matching the current state is raised before the flag flips; starting a
        // recording also marks the metadata and payload as modified.
        if (IsRecording)
            StopRecording?.Invoke(this, EventArgs.Empty);
        else
        {
            MetaModified = true;
            PayloadModified = true;
            StartRecording?.Invoke(this, EventArgs.Empty);
        }

        IsRecording = !IsRecording;

        // Tracks are disabled for the whole recording and enabled again after it stops.
        foreach (var track in Tracks)
        {
            track.IsEnabled = !IsRecording;
        }
    }

    private void ExecuteToggleMouseZoomRectangleCommand()
    {
        MouseTool = TimelineMouseTool.ZoomRectangle;
    }

    private void ExecuteToggleMousePanCommand()
    {
        MouseTool = TimelineMouseTool.Pan;
    }

    private void ExecuteToggleMouseSelectCommand()
    {
        MouseTool = TimelineMouseTool.Select;
    }

    /// <summary>
    /// Scales the viewport length by (1 - zoom) while keeping atTime at the same relative position.
    /// For example, with Begin 10, length 5, atTime 12 and zoom 0.1, the new length is 4.5 and
    /// Begin is 12 - 4.5·2/5 = 10.2, so 12 stays 40% across.
    /// </summary>
    public void ZoomAt(TimeSpan atTime, double zoom)
    {
        try
        {
            // A zoom of 1 or more gives a zero or negative width, which the Viewport setter clamps
            // to 200 microseconds.
            double zWidth = Viewport.Length.TotalSeconds * (1 - zoom);

            var newS = atTime - (zWidth * (atTime - Viewport.Begin) / Viewport.Length.TotalSeconds);

            // TimeSpan arithmetic that overflows is swallowed, so the viewport then stays as it
            // was.
            Viewport = new TimeInterval(newS, TimeSpan.FromSeconds(zWidth));
        }
        catch (OverflowException)
        {
        }
    }

    public void ZoomIn(TimeSpan atTime)
    {
        ZoomAt(atTime, DefaultZoomFactor);
    }

    public void ZoomOut(TimeSpan atTime)
    {
        ZoomAt(atTime, -DefaultZoomFactor);
    }

    /// <summary>
    /// The viewport length becomes the full timeline length, still subject to the clamps in the
    /// Viewport setter.
    /// </summary>
    public void ZoomShowAllTimeAxis()
    {
        Viewport = new TimeInterval(TimelineInterval.Center, TimelineInterval.Length);
    }

    public void ExecuteZoomShowAllYAxis()
    {
        ZoomShowAllYAxis?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens the new-track browser dialog and passes this view model under the "Timeline" key, so
    /// the dialog can add tracks to it.
    /// </summary>
    private void ExecuteAddTrackCommand()
    {
        var dialogService = Shell.Api.Services.Services.SystemDialogService;

        dialogService.ShowDialog("MiveLia/Modules/Timeline/Dialogs/NewTrackBrowserDialog", new DialogParameters { { "Timeline", this } }, null);
    }

    private bool CanExecuteAddTrackCommand()
    {
        return !IsPlaying
               && !IsRecording;
    }

    /// <summary>
    /// Clicking a different label makes it the only active one; clicking the active label again
    /// deactivates it. Both cases reset the pending live-labeling request.
    /// </summary>
    private void ExecuteActivatePredefinedLabel(TimelinePredefinedLabel? obj)
    {
        if (obj is null)
        {
            return;
        }

        if (obj != _activePredefinedLabel)
        {
            if (_activePredefinedLabel != null)
            {
                _activePredefinedLabel.IsActive = false;
            }

            obj.IsActive = true;
            _activePredefinedLabel = obj;
        }
        else
        {
            _activePredefinedLabel.IsActive = false;
            _activePredefinedLabel = null;
        }

        _startStopLiveLabeling = false;

        // The request is armed when a label is active and recording is possible, or during a
        // recording even when the label was just cleared. StartStopLiveLabeling then starts or
        // stops the live label on the next timeline growth.
        if (_activePredefinedLabel is not null && MediaSupportsRecording && LiveLabelingTrack is not null)
        {
            _startStopLiveLabeling = true;
        }
        else if (IsRecording && LiveLabelingTrack is not null)
        {
            _startStopLiveLabeling = true;
        }
    }

    /// <summary>
    /// Adds the active predefined label over the current selection. It needs an active label and a
    /// non-zero, valid selection of positive length.
    /// </summary>
    private void ExecuteCreatePredefinedLabel(ITrackViewModel? trackViewModel)
    {
        var activePredefinedLabel = PredefinedLabels?.FirstOrDefault(x => x.IsActive);
        if (activePredefinedLabel is null)
        {
            return;
        }

        if ((Selection == TimeInterval.Zero) || (Selection == TimeInterval.Invalid) || (Selection.Length.TotalSeconds <= 0))
        {
            return;
        }

        // The target track is chosen in order: the given track if it is editable, then
        // LatestActiveLabelTrack, then the first editable label track. If none exists, no label is
        // added.
        if (trackViewModel is IEditableLabelTrack editableTrack)
        {
            editableTrack.Add(activePredefinedLabel.Name, Selection.Begin.TotalSeconds, Selection.Length.TotalSeconds,
                1.0, string.Empty);
            return;
        }

        var track = LatestActiveLabelTrack;
        if (track is not null)
        {
            track.Add(activePredefinedLabel.Name, Selection.Begin.TotalSeconds, Selection.Length.TotalSeconds, 1.0,
                string.Empty);
            return;
        }
        var firstEditableTrack = Tracks.OfType<IEditableLabelTrack>().FirstOrDefault();

        firstEditableTrack?.Add(activePredefinedLabel.Name,
            Selection.Begin.TotalSeconds, Selection.Length.TotalSeconds, 1.0, string.Empty);
    }

    /// <summary>
    /// Consumes the pending request at the interval's end time: with an active label it starts a
    /// live label of that name, without one it stops the running label. The flag is cleared only
    /// when LiveLabelingTrack exists.
    /// </summary>
    private void StartStopLiveLabeling(TimeInterval startStopTime)
    {
        if (_startStopLiveLabeling)
        {
            if (_activePredefinedLabel is not null && LiveLabelingTrack is not null)
            {
                LiveLabelingTrack.StartLiveLabeling(_activePredefinedLabel.Name, startStopTime.End.TotalSeconds);

                _startStopLiveLabeling = false;
            }
            else if (_activePredefinedLabel is null && LiveLabelingTrack is not null)
            {
                LiveLabelingTrack.StopLiveLabeling(startStopTime.End.TotalSeconds);

                _startStopLiveLabeling = false;
            }
        }
    }

    private void OnLabelsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(HasLabels));
    }

    #endregion

    #region Session Handling

    /// <summary>
    /// Ends recording first, raising StopRecording while the flag is still set, and then pauses
    /// playback.
    /// </summary>
    public void Stop()
    {
        if (IsRecording)
        {
            StopRecording?.Invoke(this, EventArgs.Empty);
            IsRecording = false;
        }

        if (IsPlaying)
            IsPlaying = false;
    }

    /// <summary>
    /// Only session file repositories are saved, and only MetaModified is cleared; PayloadModified
    /// keeps its value.
    /// </summary>
    public void Commit(string filePath)
    {
        if (_repository is not ISessionFileRepository sessionRepo)
            return;

        sessionRepo.Save(filePath);
        MetaModified = false;
    }

    #endregion

    #region Dispose

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// IsDisposing becomes true on both paths, but handlers and tracks are released only when
    /// called with disposing true.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        _isDisposing = true;

        if (!disposing)
            return;

        // The collection handler is detached first, so the tracks are disposed below without the
        // remove logic of TrackCollectionChanged running.
        _trackCollection.CollectionChanged -= TrackCollectionChanged;
        ClockService.CurrentTimeInvalidated -= UpdateViewport;
        PredefinedLabels.CollectionChanged -= OnLabelsChanged;
        ClockService?.Reset();

        foreach (var track in Tracks.OfType<IDisposable>())
        {
            track.Dispose();
        }
    }

    #endregion

    /// <summary>
    /// Exposes BindableBase's protected RaisePropertyChanged through the interface, so objects
    /// holding this view model as IRaisePropertyChanged can raise its change notifications.
    /// </summary>
    void IRaisePropertyChanged.RaisePropertyChanged(string propertyName)
    {
        RaisePropertyChanged(propertyName);
    }
}
