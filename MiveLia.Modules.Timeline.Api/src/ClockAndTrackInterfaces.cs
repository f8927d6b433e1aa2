using System;
using System.Collections.Generic;
using MiveLia.Track.Repositories;
using Brirotra;

namespace MiveLia.Modules.Timeline.Api
{
    public enum ConfidenceDisplays
    {
        Max,
        Min,
        Average,
    }

    public enum CreationMethods
    {
        ArgMax,
    }

    public enum DataAlignment
    {
        Begin,
        Center,
        End,
    }

    public interface IClockService
    {
        /// <summary>
        /// Raised with the new clock time whenever the current time changes, including after a
        /// seek.
        /// </summary>
        event EventHandler<TimeSpan>? CurrentTimeInvalidated;
        event EventHandler? ClockCompleted;

        /// <summary>
        /// Current position on the timeline, before any per-track offset.
        /// </summary>
        TimeSpan Time { get; }

        /// <summary>
        /// Starts the timeline. Timeline starts at SpeedRatio = 1
        /// </summary>
        public void StartClock();
        /// <summary>
        /// Pauses the timeline
        /// </summary>
        public void PauseClock();
        /// <summary>
        /// Stops the timeline and sets the TimeSpan back to 0
        /// </summary>
        public void StopClock();
        /// <summary>
        /// Seeks the timeline at certain timepoint in seconds
        /// </summary>
        public void Seek(double timeInSeconds);
        /// <summary>
        /// Set the speed of the timeline
        /// </summary>
        /// <param name="speedRatio">1x, 2x and 0.5x</param>
        public void SetSpeedRatio(double speedRatio);
        /// <summary>
        /// Set the duration of the timeline
        /// </summary>
        public void SetDuration(TimeSpan duration);
        /// <summary>
        /// Register a timeline/track to the Clock
        /// </summary>
        /// <param name="trackViewModel">Pass a trackviewmodel that will register to this clock</param>
        /// <param name="offset">The offset of the track on the timeline</param>
        public void RegisterTimeline(ITrackViewModel trackViewModel, Uri? mediaSource = null, TimeSpan offset = default);
        /// <summary>
        /// Counterpart to RegisterTimeline for a track that no longer follows this clock.
        /// </summary>
        public void RemoveTimeline(ITrackViewModel trackViewModel);
        /// <summary>
        /// Applies changes made to an already registered track, such as a new offset.
        /// </summary>
        public void UpdateTimeline(ITrackViewModel trackViewModel);
        /// <summary>
        /// Resets the clock
        /// </summary>
        public void Reset();
    }

    public interface IBoundingBoxViewModel : ITrackViewModel
    {
        IStreamTrackRepository<TimeCoded<IBoundingBoxLabel>> Repository { get; }
    }

    /// <summary>
    /// A track that shows a video, recorded or live.
    /// </summary>
    public interface IVideoTrackTrackViewModel : ITrackViewModel
    {
    }

    public interface ILabelTrack : ITrackViewModel
    {
        ICollection<ILabel> Labels { get; }
    }

    public interface IDataTrackViewModel : ITrackViewModel
    {
        /// <summary>
        /// Names of the indexed channels of the data, as given by the track.
        /// </summary>
        string[] IndexNames { get; }

        Shape Shape { get; }

        /// <summary>
        /// Lets callers check for gaps or NaN values before computing over the data.
        /// </summary>
        bool ContainsNanOrEmptyDataPoints();
    }

    public interface IFrequencyTrackViewModel
    {
        double Frequency { get; set; }

        /// <summary>
        /// Tells whether the track holds audio rather than sampled sensor data.
        /// </summary>
        bool IsAudio();
    }
}
