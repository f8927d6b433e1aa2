/*
 * Presents a track of time-coded segments, each a float array with a begin time and duration in
 * seconds, and can drive the timeline's display window from them. Turning ShowDisplayWindows on
 * sets the window to the segment nearest the viewport start and switches the option off on the
 * other time-coded tracks. Viewport changes then keep the window following. Turning it off clears
 * the window and the subscription, and recording forces it off on all such tracks. AddOffset
 * shifts the repository's timings and resets the bound list. Saving writes through the repository,
 * and virtual tracks are exported to CSV.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;
using Brirotra;
using ISignalSegment = Brirotra.TimeCoded<float[]>;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks
{
    internal class TimeCodedTrackViewModel : DataTrackViewModelBase<ISignalSegment>
    {
        private readonly ITimeCodedDataTrackRepository _dataRepository;
        public ICommand ShowOffsetToolCommand { get; }
        private bool _showDisplayWindows;
        private bool _displayWindowsLocked;

        /// <summary>
        /// Starts true from the constructor and is named by the LockableProperty attribute on
        /// ShowDisplayWindows.
        /// </summary>
        public bool DisplayWindowsLocked
        {
            get => _displayWindowsLocked;
            set => SetProperty(ref _displayWindowsLocked, value);
        }

        [Category("Visual")]
        [Description("Display Window in timeline. You can only activate for one track in same timeline.")]
        [DisplayName("Display Windows")]
        [LockableProperty(nameof(DisplayWindowsLocked))]
        public bool ShowDisplayWindows
        {
            get => _showDisplayWindows;
            set
            {
                // Enabling during recording turns the option off on every time-coded track, this
                // one included, and leaves this value unchanged; disabling during recording goes
                // through normally.
                if (value && Timeline.IsRecording)
                {
                    Timeline.Tracks.OfType<TimeCodedTrackViewModel>().ToList().ForEach((t) => t.ShowDisplayWindows = false);
                    return;
                }
                
                // Subscribing and unsubscribing happen only inside this branch, so they follow
                // SetProperty's result rather than every assignment.
                if (SetProperty(ref _showDisplayWindows, value))
                {
                    if (value)
                    {
                        // An empty track leaves the current window untouched, but still turns the
                        // other tracks off and subscribes.
                        if (DataPoints.Count > 0)
                        {
                            var closestDataIndex = GetClosestDataPointIndex(Timeline.Viewport.Begin.TotalSeconds);
                            var start = DataPoints[closestDataIndex].Begin;
                            var duration = DataPoints[closestDataIndex].Duration;
                            Timeline.DisplayWindows = new TimeInterval(start, duration);
                        }

                        // Each other track is switched off through its own setter, which also
                        // removes its viewport subscription.
                        foreach (var track in Timeline.Tracks.OfType<TimeCodedTrackViewModel>())
                        {
                            if (track == this) continue;
                            track.ShowDisplayWindows = false;
                        }

                        // The handler receives every timeline property change and filters for
                        // Viewport itself.
                        Timeline.PropertyChanged += OnTimelineViewportChanged;
                    }
                    else
                    {
                        Timeline.DisplayWindows = TimeInterval.Zero;
                        Timeline.PropertyChanged -= OnTimelineViewportChanged;
                    }

                }
            }
        }

        private void OnTimelineViewportChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recording that starts while windows are shown turns them off everywhere, which also
            // unsubscribes this handler.
            if (Timeline.IsRecording)
            {
                Timeline.Tracks.OfType<TimeCodedTrackViewModel>().ToList().ForEach((t) => t.ShowDisplayWindows = false);
                return;
            }

            // As when turning windows on, an empty track leaves the current window unchanged.
            if (e.PropertyName != nameof(Timeline.Viewport) || DataPoints.Count == 0) return;
            var closestDataIndex = GetClosestDataPointIndex(Timeline.Viewport.Begin.TotalSeconds);
            var start = DataPoints[closestDataIndex].Begin;
            var duration = DataPoints[closestDataIndex].Duration;
            Timeline.DisplayWindows = new TimeInterval(start, duration);
        }

        public TimeCodedTrackViewModel(ITimelineViewModel timeline, ITimeCodedDataTrackRepository dataRepository, IPropertiesService propertiesService)
            : base(timeline, dataRepository, propertiesService)
        {
            _dataRepository = dataRepository;
            ShowOffsetToolCommand = new DelegateCommand(ShowOffsetTool);
            DisplayWindowsLocked = true;
        }

        public void AddOffset(TimeSpan delta)
        {
            // After the shift, a Reset makes bound views re-read every segment, and both flags are
            // set because the timings in the payload changed.
            _dataRepository.AdjustOffset(delta);
            DataPoints.RaiseReset();
            MetaModified = true;
            PayloadModified = true;
        }

        private void ShowOffsetTool()
        {
            ISystemDialogService dialogService = MiveLia.Shell.Api.Services.Services.SystemDialogService;
            // The dialog receives this track as its "Track" parameter, and no result callback is
            // given.
            dialogService.ShowDialog("MiveLia/Modules/DataTrack/Dialogs/OffsetToolDialog", new Prism.Dialogs.DialogParameters { { "Track", this } }, null);
        }

        /// <summary>
        /// Measures each segment's begin, center or end (per DataAlignment) against center and
        /// returns the nearest index; example with Begin alignment, segments at 0, 5 and 10 s and
        /// center 6.2 give distances 6.2, 1.2 and 3.8, so index 1. OrderBy is stable, so ties go to
        /// the lower index; First throws on an empty track, which callers check beforehand.
        /// </summary>
        private int GetClosestDataPointIndex(double center)
        {
            var index = 0;
            switch (DataAlignment)
            {
                case DataAlignment.Begin:
                    index = DataPoints.Select((x, i) => new { Start = x.Begin, Index = i }).OrderBy(x => Math.Abs(x.Start - center)).First().Index;
                    break;
                case DataAlignment.Center:
                    index = DataPoints.Select((x, i) => new { Center = x.Begin + x.Duration / 2, Index = i }).OrderBy(x => Math.Abs(x.Center - center)).First().Index;
                    break;
                case DataAlignment.End:
                    index = DataPoints.Select((x, i) => new { End = x.Begin + x.Duration, Index = i }).OrderBy(x => Math.Abs(x.End - center)).First().Index;
                    break;
            }

            return index;
        }

        protected override float[] GetSampleAt(TimeSpan time)
        {
            // Starts from Single.MaxValue and keeps the first segment on ties because of the
            // strict comparison; an empty track returns null.
            double minDistance = Single.MaxValue;
            float[] point = null;
            double t = time.TotalSeconds;
            foreach (var sample in DataPoints)
            {
                double distance = Math.Abs(AlignSampleTime(sample) - t);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    point = sample.Value;
                }
            }
            return point;
        }

        private double AlignSampleTime<T>(Brirotra.TimeCoded<T> t)
        {
            // Unlike GetClosestDataPointIndex, which falls back to index 0, an unrecognized
            // alignment throws here.
            return DataAlignment switch
            {
                DataAlignment.Begin => t.Begin,
                DataAlignment.Center => t.Center,
                DataAlignment.End => t.End,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public override void SavePayload()
        {
            // The repository writes its own payload; the modified flags are not touched here.
            _dataRepository.WritePayload();
        }

        public override void CreatePayload(ITrackEntity entity, ISessionFileContext context, params object[] args)
        {
            // Only virtual repositories are exported, always as CSV; otherwise nothing happens.
            if (_dataRepository is IVirtualRepository)
            {
                using CsvDataFileRepository repo = new CsvDataFileRepository(entity, context);
                repo.CreatePayload(DataPoints, args);
            }
        }
    }
}
