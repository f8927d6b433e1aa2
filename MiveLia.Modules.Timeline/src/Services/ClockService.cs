/*
 * Drives synchronized playback of timeline tracks with WPF animation clocks. Each registered track
 * adds one child timeline to a single ParallelTimeline: a MediaTimeline when a media source is
 * given, otherwise a 0-to-1 DoubleAnimation. The track is also recorded in a TrackTimeline entry.
 * SetDuration restarts a 500 ms throttle timer whose tick calls SetClocks, which shifts child
 * begin times relative to the earliest track, builds a ClockGroup and gives each track a
 * TrackClock for its matching child clock. Play, pause, stop, seek and speed calls act on that
 * group's controller and do nothing until a group exists, while clock ticks are turned back into
 * timeline seconds and reported through CurrentTimeInvalidated and Time.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MiveLia.Modules.Timeline.Services
{
    /// <summary>
    /// Binds one child animation timeline to the track it drives and the offset it was registered
    /// with, so UpdateTimeline can re-register the track with the same source and offset.
    /// </summary>
    internal class TrackTimeline
    {
        public System.Windows.Media.Animation.Timeline Timeline { get; }
        public ITrackViewModel Track { get; }
        public TimeSpan Offset { get; }

        public TrackTimeline(System.Windows.Media.Animation.Timeline timeline, ITrackViewModel track, TimeSpan offset = default)
        {
            Timeline = timeline;
            Track = track;
            Offset = offset;
        }
    }

    internal class ClockService : IClockService
    {
        private readonly ParallelTimeline _parallelTimeline;
        /// <summary>
        /// TrackTimeline does not override equality, so registering the same track twice yields two
        /// entries; RemoveTimeline and UpdateTimeline act on the first match.
        /// </summary>
        private readonly HashSet<TrackTimeline> _trackTimelines;
        /// <summary>
        /// Begin of the earliest track in seconds, set by AdjustTimelinesToOffsets; clock time plus
        /// this value gives timeline time, e.g. earliest -2 s and clock 5 s means timeline 3 s.
        /// </summary>
        private double _earliestBeginTime = 0;
        /// <summary>
        /// Kept so clock groups built later by SetClocks start at the last requested speed.
        /// </summary>
        private double _speedRatio = 1;

        /// <summary>
        /// Null until SetClocks succeeds and again after Reset, which is why every control method
        /// checks it first.
        /// </summary>
        private ClockGroup _clockGroup;
        private DispatcherTimer _durationChangedThrottleTimer;

        public event EventHandler<TimeSpan> CurrentTimeInvalidated;
        public event EventHandler ClockCompleted;

        public TimeSpan Time { get; private set; } 

        public ClockService()
        {
            _parallelTimeline = new ParallelTimeline
            {
                FillBehavior = FillBehavior.HoldEnd,
            };

            _trackTimelines = new HashSet<TrackTimeline>();
        }

        public void StartClock()
        {
            // Without a clock group, because nothing has gone through SetClocks yet, starting does
            // nothing.
            if (_clockGroup?.Controller == null)
            {
                return;
            }

            // Only set clocks if the duration doesn't match
            var duration = _clockGroup.NaturalDuration;
            // A new group is built when the old one has run to its end or is no longer active, for
            // example after StopClock, so playback starts a fresh clock instead of resuming a
            // finished one.
            if (duration <= _clockGroup.CurrentTime || _clockGroup.CurrentState != ClockState.Active)
            {
                SetClocks();
            }

            _clockGroup.Controller?.Resume();
        }

        public void PauseClock()
        {
            _clockGroup?.Controller?.Pause();
        }

        public void StopClock()
        {
            _clockGroup?.Controller?.Stop();
        }

        public void Seek(double timeInSeconds)
        {
            Time = TimeSpan.FromSeconds(timeInSeconds);

            // The following early return avoids re-seeking the timeline after
            // the groups are reset when an external file changes.
            // This fixes a side effect that led to undo-ing a sample change without the need to  manually hit seek after using undo via e.g. ctrl+z.
            // 
            // For context: The resetting makes sense, the re-seeking does not. Whenever a seek happens, under the hood the event handler
            // OnCurrentTimeInvalidated is called, which checks whether timeline playback should be stopped if the range is outside bounds (should be?).
            // Since the clocks were reset, the time is also.

            var currentTime = _clockGroup?.CurrentTime ?? default;
            // Within 5 ms of where the clock already is, no seek is issued; e.g. earliest begin -2
            // s, clock at 5 s, Seek(3.001) returns here.
            if (Math.Abs(timeInSeconds - (currentTime.TotalSeconds + _earliestBeginTime)) < 0.005)
            {
                return;
            }

            // Converts timeline seconds to clock seconds and clamps times before the earliest
            // track to the clock start, e.g. earliest 1 s and Seek(0.5) seeks to 0.
            var calculatedTime = timeInSeconds - _earliestBeginTime;
            if (calculatedTime < 0)
            {
                calculatedTime = 0;
            }

            _clockGroup?.Controller?.Seek(TimeSpan.FromSeconds(calculatedTime), TimeSeekOrigin.BeginTime);
        }
        
        public void SetSpeedRatio(double speedRatio)
        {
            SetSpeedRatioInternal(speedRatio);
            _speedRatio = speedRatio;
        }

        public void SetDuration(TimeSpan duration)
        {
            // Only the template timeline changes here; the running clock group keeps its old
            // duration until the throttled SetClocks builds a new one.
            _parallelTimeline.Duration = new Duration(TimeSpan.FromSeconds(duration.TotalSeconds));

            // Use throttle timer to avoid updating while properties are changing, this would lead to glitches in clock positioning etc.
            if (_durationChangedThrottleTimer == null)
            {
                _durationChangedThrottleTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(500)
                };
                _durationChangedThrottleTimer.Tick += SetDurationInternal;
                _durationChangedThrottleTimer.Start();
            }
            else
            {
                // Restarting the timer pushes the rebuild back, so a burst of calls ends in one
                // SetClocks 500 ms after the last call.
                _durationChangedThrottleTimer.Stop();
                _durationChangedThrottleTimer.Start();
            }
        }

        public void RegisterTimeline(ITrackViewModel trackViewModel, Uri? mediaSource = null, TimeSpan offset = default)
        {
            System.Windows.Media.Animation.Timeline timeline;

            // Mandatory default time attributes, as each clock service track should have a defined starting point and end point.
            var startTime = trackViewModel.TrackInterval.Begin.TotalSeconds + offset.TotalSeconds;
            // The offset cancels out of the length, so duration is End minus Begin, clamped to 0
            // when End is before Begin; Begin 2 s and End 7 s give 5 s.
            var duration = Math.Max(trackViewModel.TrackInterval.End.TotalSeconds + offset.TotalSeconds - startTime, 0);


            // Child names are four random letters plus the track name and file extension with
            // every non-letter removed; SetClocks finds each track's clock by this name.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z]");
            // The name of the track should be unique,so we should remove '.' and 'wav' for random key generation.
            var randomKey = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz", 4)
            .Select(s => s[new Random().Next(s.Length)]).ToArray());

            //Invalid TrackIntervals wont have any end times clock will round up. Let's set them to zero.
            if (trackViewModel.TrackInterval == Brirotra.TimeInterval.Invalid)
            {
                startTime = 0;
                duration = 0;
            }

            if (mediaSource != null)
            {
                // BeginTime here is provisional, because AdjustTimelinesToOffsets overwrites it
                // before each clock group is built.
                timeline = new MediaTimeline(mediaSource)
                {
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(Math.Max(startTime, 0)),
                    Duration = TimeSpan.FromSeconds(duration),
                    Name = randomKey + rgx.Replace(trackViewModel.Name + System.IO.Path.GetExtension(trackViewModel.FileName), ""),
                };
            }
            else
            {
                // Tracks without media get a 0-to-1 animation over the same span, so they still
                // get a clock with a begin and a duration.
                timeline = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(duration))
                {
                    FillBehavior = FillBehavior.HoldEnd,
                    BeginTime = TimeSpan.FromSeconds(Math.Max(startTime, 0)),
                    Name = randomKey + rgx.Replace(trackViewModel.Name + System.IO.Path.GetExtension(trackViewModel.FileName), ""),
                };
            }

            // The new child has no clock until the next SetClocks.
            _parallelTimeline.Children.Add(timeline);

            var trackTimeline = new TrackTimeline(timeline, trackViewModel, offset);
            _trackTimelines.Add(trackTimeline);
        }

        public void RemoveTimeline(ITrackViewModel trackViewModel)
        {
            // Matches by view-model reference; an unknown track leaves both collections unchanged.
            var timeline = _trackTimelines.FirstOrDefault(x => x.Track == trackViewModel);
            if (timeline == null)
            {
                return;
            }

            var clockTimeline = timeline.Timeline;
            if (clockTimeline == null)
            {
                return;
            }

            _parallelTimeline.Children.Remove(clockTimeline);

            _trackTimelines.Remove(timeline);
        }

        public void UpdateTimeline(ITrackViewModel trackViewModel)
        {
            var timeline = _trackTimelines.FirstOrDefault(x => x.Track == trackViewModel);
            if (timeline == null)
            {
                return;
            }
            // Re-registering rebuilds the name, begin and duration from the track's current
            // interval.
            RemoveTimeline(trackViewModel);
            if(timeline != null)
            {
                // Media tracks keep their source and offset; other tracks are re-registered with
                // the default offset.
                if (timeline.Timeline is MediaTimeline mediaTimeline)
                {
                    RegisterTimeline(timeline.Track, mediaTimeline.Source, timeline.Offset);

                    return;
                }
            }
            // Not a MediaTimeline
            RegisterTimeline(timeline.Track, null);
        }

        private void SetClocks(bool resetTime = true)
        {
            // With no children there is nothing to clock, and the previous group, if any, stays in
            // place.
            if (_parallelTimeline.Children.Count == 0)
            {
                return;
            }

            AdjustTimelinesToOffsets();

            var clockGroup = _parallelTimeline.CreateClock();
            if (clockGroup.Controller == null)
            {
                return;
            }
            
            // The group starts paused so StartClock decides when it runs, and it takes the stored
            // speed ratio.
            clockGroup.Controller.Pause();
            clockGroup.Controller.SpeedRatio = _speedRatio;
            // With resetTime false the new group continues at the old group's time; by default it
            // starts at its beginning.
            if (_clockGroup != null && _clockGroup.CurrentTime.HasValue && !resetTime)
                clockGroup.Controller?.Seek(_clockGroup.CurrentTime.Value, TimeSeekOrigin.BeginTime);

            // Assign individual timeline clocks
            foreach (var trackTimeline in _trackTimelines)
            {
                // Lookup is by child name; if no child matches, the track's clock is built around
                // null.
                var child = clockGroup.Children.FirstOrDefault(x => x.Timeline.Name == trackTimeline.Timeline.Name);
                trackTimeline.Track.Clock = new TrackClock(this, child);
            }
            // Handlers move from the old group to the new one, so only the current group reports
            // time and completion.
            if (_clockGroup != null)
            {
                _clockGroup.CurrentTimeInvalidated -= OnCurrentTimeInvalidated;
                _clockGroup.Completed -= OnClockCompleted;
            }
            _clockGroup = clockGroup;
            _clockGroup.CurrentTimeInvalidated += OnCurrentTimeInvalidated;
            _clockGroup.Completed += OnClockCompleted;
        }

        private void AdjustTimelinesToOffsets()
        {
            // Shift everything before 0 to offset format
            var startTrackTimeline = _trackTimelines.MinBy(x => x.Track.TrackInterval.Begin);
            // MinBy returns null only when no tracks are registered.
            if (startTrackTimeline == null)
            {
                return;
            }

            var earliestBeginTime = startTrackTimeline.Track.TrackInterval.Begin.TotalSeconds;
            foreach (var trackTime in _trackTimelines)
            {
                var beginTime = trackTime.Track.TrackInterval != Brirotra.TimeInterval.Invalid ? trackTime.Track.TrackInterval.Begin.TotalSeconds : 0;
                // Begin times are shifted so the earliest track starts at clock 0, e.g. earliest
                // -2 s and a track at 3 s gets 5 s; a begin of exactly 0 or an invalid interval is
                // placed at 0 without shifting.
                trackTime.Timeline.BeginTime = TimeSpan.FromSeconds(beginTime == 0 ? 0: beginTime + (earliestBeginTime * -1));
            }

            _earliestBeginTime = earliestBeginTime;
        }

        private void OnCurrentTimeInvalidated(object? sender, EventArgs e)
        {
            // Ticks from a paused group are ignored, so neither the event nor Time changes while
            // paused.
            if (_clockGroup.IsPaused)
            {
                return;
            }
            TimeSpan currentTime = _clockGroup.CurrentTime ?? default;
            var timeSpan = TimeSpan.FromSeconds(_earliestBeginTime + currentTime.TotalSeconds);

            CurrentTimeInvalidated?.Invoke(null, timeSpan);
            Time = timeSpan;

            // Reaching the natural duration pauses the group so it holds at the end.
            if (_clockGroup.CurrentTime == _clockGroup.NaturalDuration)
            {
                PauseClock();
            }
        }
        private void OnClockCompleted(object? sender, EventArgs e)
        {
            // The handler is detached around the rewind so seeking to 0 raises no time update
            // before ClockCompleted fires.
            _clockGroup.CurrentTimeInvalidated -= OnCurrentTimeInvalidated;
            PauseClock();
            Seek(0);
            _clockGroup.CurrentTimeInvalidated += OnCurrentTimeInvalidated;
            ClockCompleted?.Invoke(null, EventArgs.Empty);
        }

        private void SetSpeedRatioInternal(double speedRatio)
        {
            if (_clockGroup?.Controller == null)
            {
                return;
            }
            _clockGroup.Controller.SpeedRatio = speedRatio;
        }

        private void SetDurationInternal(object? sender, EventArgs e)
        {
            // Runs on the throttle tick; the timer is stopped afterwards so it fires once per
            // burst of SetDuration calls.
            SetClocks();
            _durationChangedThrottleTimer?.Stop();
        }

        /// <summary>
        /// Drops all tracks and the group, so StartClock does nothing until tracks are registered
        /// again and SetDuration rebuilds the clocks.
        /// </summary>
        public void Reset()
        {
            StopClock();
            if (_clockGroup != null)
            {
                _clockGroup.CurrentTimeInvalidated -= OnCurrentTimeInvalidated;
                _clockGroup.Completed -= OnClockCompleted;
            }
            if (_durationChangedThrottleTimer != null)
            {
                _durationChangedThrottleTimer.Tick -= SetDurationInternal;
                // The next SetDuration creates a fresh timer.
                _durationChangedThrottleTimer = null;
            }
            _clockGroup = null;
            _parallelTimeline.Children.Clear();
            _trackTimelines.Clear();
        }
    }
}
