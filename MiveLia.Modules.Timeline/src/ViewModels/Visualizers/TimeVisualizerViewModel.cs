/*
 * Computes the time readout and progress fraction for the timeline's playback controls from the
 * timeline's viewport and interval. The values are recomputed when the timeline reports a change
 * to either of them, or when the display mode switches between absolute and elapsed time; the mode
 * is saved to settings. Overflowing TimeSpan arithmetic is caught and the previous readout
 * restored.
 */
using MiveLia.Modules.Timeline.Api;
using Brirotra.Logger;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows.Input;
using MiveLia.Modules.Timeline.Properties;

namespace MiveLia.Modules.Timeline.ViewModels.Visualizers
{
    internal enum DisplayMode
    {
        AbsoluteTime,
        Elapsed,
    }

    internal class TimeVisualizerViewModel : BindableBase, ITrackVisualizer
    {
        private DisplayMode _displayMode;

        /// <summary>
        ///     Store the current DisplayTime value in cases where maximum (the DisplayTime) is reached
        ///     and it overflows and throw exception. This is used to roll back one step to free the
        ///     DisplayTime to maximum its valid value
        /// </summary>
        private TimeSpan _prevDisplayTime;

        /// <summary>
        /// Store the current DisplayDuration value, same as used for the _prevDisplayTime
        /// </summary>
        private TimeSpan _prevDisplayDuration;

        private TimeSpan _displayTime;

        private TimeSpan _displayDuration;
        private double _progress;
        private ITimelineViewModel _timeline;

        public DisplayMode DisplayMode
        {
            get => _displayMode;
            set
            {
                // UpdateDisplayTime runs as SetProperty's change callback, and the setting is
                // written only when the mode actually changed.
                if(SetProperty(ref _displayMode, value, UpdateDisplayTime))
                {
                    Settings.Default.TimeDisplayMode = value;
                }
            }
        }

        public TimeSpan DisplayTime
        {
            get => _displayTime;
            set => SetProperty(ref _displayTime, value);
        }

        public TimeSpan DisplayDuration
        {
            get => _displayDuration;
            set => SetProperty(ref _displayDuration, value);
        }

        public ICommand ToggleDisplayModeCommand { get; }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string Name => "Playback Controls";

        /// <summary>
        /// With no track, this visualizer sorts ahead of all track visualizers in
        /// TrackVisualizerCollection.
        /// </summary>
        public ITrackViewModel Track => null;
        /// <summary>
        /// Always reports visible; assignments are ignored.
        /// </summary>
        public bool Visible
        {
            get => true;
            set { }
        }

        public TimeVisualizerViewModel(ITimelineViewModel timeline)
        {
            _timeline = timeline;
            ToggleDisplayModeCommand = new DelegateCommand(ExecuteToggleDisplayModeCommand);
            _timeline.PropertyChanged += TimelinePropertyChanged;

            // The field is set directly so the setting isn't written back and no callback runs;
            // the following call fills in the initial values.
            _displayMode = Settings.Default.TimeDisplayMode;
            UpdateDisplayTime();
        }

        private void TimelinePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // Only interval and viewport changes affect the readout; other properties are
                // ignored.
                case nameof(ITimelineViewModel.TimelineInterval):
                case nameof(ITimelineViewModel.Viewport):
                    UpdateDisplayTime();
                    break;
            }
        }

        private void ExecuteToggleDisplayModeCommand()
        {
            switch (DisplayMode)
            {
                case DisplayMode.AbsoluteTime:
                    DisplayMode = DisplayMode.Elapsed;
                    break;
                case DisplayMode.Elapsed:
                    DisplayMode = DisplayMode.AbsoluteTime;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void UpdateDisplayTime()
        {
            // Snapshot taken before any assignment, so the catch can undo a partial update.
            _prevDisplayTime = DisplayTime;
            _prevDisplayDuration = DisplayDuration;
            try
            {
                switch (DisplayMode)
                {
                    case DisplayMode.AbsoluteTime:
                        // Absolute mode: with an interval of 10s to 70s and the viewport starting
                        // at 25s, the readout is 25s of 70s.
                        DisplayTime = _timeline.Viewport.Begin;
                        DisplayDuration = _timeline.TimelineInterval.End;
                        break;
                    case DisplayMode.Elapsed:
                        // Elapsed mode: the same example gives 15s of 60s.
                        DisplayTime = _timeline.Viewport.Begin - _timeline.TimelineInterval.Begin;
                        DisplayDuration = _timeline.TimelineInterval.Length;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Computed in both modes as the share of the interval before the viewport start;
                // the example gives 15/60 = 0.25.
                Progress = (_timeline.Viewport.Begin - _timeline.TimelineInterval.Begin) / _timeline.TimelineInterval.Length;
            }
            catch (OverflowException exception)
            {
                // An overflowing subtraction skips the remaining assignments, so Progress keeps
                // its old value and both times are restored.
                AppLog.WriteError("PlaybackControlsViewModel", "You have reached the max zoom out level " + exception.Message);
                DisplayTime = _prevDisplayTime;
                DisplayDuration = _prevDisplayDuration;
            }

        }
    }
}
