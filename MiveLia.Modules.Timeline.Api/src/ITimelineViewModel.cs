/*
 * Defines what a timeline view model exposes: its time intervals (viewport, selection, data),
 * playback and recording state, the track and visualizer collections, labeling state and
 * undo/redo. It also declares operations to add, replace, clone or generate tracks, zoom, commit
 * and stop. It extends INotifyPropertyChanged, so bound views can observe its settable properties,
 * and IDisposable, with IsDisposing exposing teardown state.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.UndoRedo;

namespace MiveLia.Modules.Timeline.Api;

public interface ITimelineViewModel : INotifyPropertyChanged, IDisposable
{
    // Identity Information
    Guid Id { get; set; }

    // Time Information
    TimeInterval Viewport { get; set; } // visible area
    TimeInterval Selection { get; set; } // selected area
    TimeInterval DisplayWindows { get; set; } // area covered by both Viewport and DisplayWindow. Can be larger than data!
    /// <summary>
    /// TimelineInterval and DataInterval are get-only, so callers can read them but cannot set them
    /// through this interface.
    /// </summary>
    TimeInterval TimelineInterval { get; }
    TimeInterval DataInterval { get; }
    TimeSpan MouseTime { get; set; }

    // Zoom & scrolling
    // Mouse state
    TimelineMouseTool MouseTool { get; set; }

    // Data & Labeling
    ILabel ActiveLabel { get; set; }

    // Transport
    double SpeedRatio { get; set; }
    bool IsPlaying { get; }
    bool IsRecording { get; }
    bool IsDisposing { get; }
    bool MediaSupportsRecording { get; set; }
    bool AudioMuted { get; set; }

    // Track Management
    // Track data streams
    ITrackList Tracks { get; }
    /// <summary>
    /// Uses the standard collection-change handler, so subscribers receive the change action and
    /// the affected items.
    /// </summary>
    event NotifyCollectionChangedEventHandler TracksCollectionChanged;
    ITrackVisualizerList Visualizers { get; }
    // Metadata for overview
    ObservableCollection<ITrackOverview> OverviewScrollers { get; }

    // Labeling
    ObservableCollection<TimelinePredefinedLabel> PredefinedLabels { get; }
    bool HasLabels { get; }
    IClockService ClockService { get; }

    IEditableLabelTrack LatestActiveLabelTrack { get; set; }
    IEditableLabelTrack LiveLabelingTrack { get; set; }

    IUndoRedoContext UndoRedoContext { get; }

    bool IsVirtual { get; }

    // Methods

    ITrackViewModel AddNewTrack(string name, string fileName, string payloadStreamFormat, TimeCodedType timeCoded, Shape shape, double? frequency = null);

    /// <summary>
    /// Takes the same descriptors as AddNewTrack plus the track being replaced; frequency defaults
    /// to null when omitted.
    /// </summary>
    ITrackViewModel ReplaceTrack(ITrackViewModel trackToReplace, string name, string fileName, string payloadStreamFormat, TimeCodedType timeCoded, Shape shape, double? frequency = null);
    /// <summary>
    /// This overload builds the track from an existing repository instead of name, file and format
    /// descriptors.
    /// </summary>
    ITrackViewModel AddNewTrack(Track.Repositories.ITrackRepository source);
    ITrackViewModel CloneTrack(string sourceTrackFileName, string targetTrackName, string targetTrackFileName, TimeCodedType timeCoded, Shape shape, double? frequency = null);

    ITrackViewModel GenerateLabelTrack(ITrackViewModel sourceTrack, CreationMethods creationMethod, double threshold, ConfidenceDisplays selectedDisplay);


    string DirectoryPath { get; }
    bool PayloadModified { get; }
    bool MetaModified { get; }

    bool TimelineBusy { get; set; }
    string TimelineErrorMessage { get; set; }


    /// <summary>
    /// ZoomIn and ZoomOut take only a time position, while ZoomAt also takes an explicit zoom
    /// value.
    /// </summary>
    void ZoomIn(TimeSpan atTime);
    void ZoomOut(TimeSpan atTime);
    void ZoomAt(TimeSpan atTime, double zoom);

    void ZoomShowAllTimeAxis();
    /// <summary>
    /// The Y-axis fit is an event rather than a method, so the view model signals listeners instead
    /// of offering a call.
    /// </summary>
    event EventHandler ZoomShowAllYAxis;

    void Commit(string filePath);

    /// <summary>
    /// Recording start and stop are exposed only as events; Stop is the only transport method
    /// declared.
    /// </summary>
    event EventHandler StartRecording;
    event EventHandler StopRecording;
    void Stop();
}
