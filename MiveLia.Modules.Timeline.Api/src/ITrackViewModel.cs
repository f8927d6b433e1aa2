using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// A contract for the model of a track that participate in the timeline
    /// visualization.
    /// </summary>
    /// <remarks>
    /// This interface should be used by any first party timeline components that
    /// depend on a track instance. The reason for not using the concrete TrackVm
    /// class is to avoid dependency to the Timeline assembly.
    /// </remarks>
    public interface ITrackViewModel : INotifyPropertyChanged, IDisposable
    {
        string Name { get; set; }
        string FileName { get; set; }
        string PayloadStreamFormat { get; }
        bool Visible { get; set; }
        bool Highlight { get; set; }
        string ErrorMessage { get; }
        bool RepositoryHasError { get; }
        /// <summary>
        /// Must be unique per track; it drives the order in ITrackList and is persisted with
        /// timeline configurations.
        /// </summary>
        int SortOrder { get; set; }
        bool SortOrderLocked { get; set; }
        bool IsPreviewOnly { get; set; }
        bool IsEnabled { get; set; }
        ICommand SelectCommand { get; }
        ICommand DeleteTrackCommand { get; }
        ITimelineViewModel Timeline { get; }
        TimeInterval TrackInterval { get; }
        bool MetaModified { get; set; }
        bool PayloadModified { get; set; }
        string SaveDescription { get; }
        /// <summary>
        /// Observable, so adding or removing visualizers updates bound views without a reset.
        /// </summary>
        ObservableCollection<ITrackVisualizer> Visualizers { get; }
        ITrackOverview OverviewScroller { get; }
        bool CanResize { get; }
        double Height { get; set; }
        TrackClock Clock { get; set; }
        /// <summary>
        /// Read before ScanPayload to decide whether a full scan of the payload is required.
        /// </summary>
        bool FullPayloadScanNeeded { get; }
        bool CanGenerateLabelTrack { get; }
        TimeCodedType TimeCodedType { get; }

        /// <summary>
        /// Saves the payload of the track in its current state.
        /// </summary>
        void SavePayload();
        void ScanPayload();
        /// <summary>
        /// Extra arguments are passed as an untyped params array, so callers and implementations
        /// must agree on their count and order.
        /// </summary>
        void CreatePayload(ITrackEntity entity, ISessionFileContext context, params Object[] args);
        void RegisterTimelineWithClockService();
    }
}
