/*
 * Plays a frequency data track through an NAudio output device and can keep a shared TrackClock
 * aligned with what is actually being heard. Play rebuilds the device and a RepositoryWaveProvider
 * whose sample rate is the track frequency times the speed. It seeks the provider to the clock's
 * current time minus the track offset. It starts a 100 ms timer only when a clock is given. On
 * each tick, inside DispatcherHelper.Invoke, the device position is scaled by speed and shifted
 * back into clock time, and the clock is sought only when it drifts by more than 0.08 s. Stop and
 * Dispose stop the timer and release the device.
 */
using MiveLia.Modules.DataTrack.Controls.Plots;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using NAudio.Utils;
using NAudio.Wave;
using System;
using System.Timers;
using Timer = System.Timers.Timer;
using System.Windows;

namespace MiveLia.Modules.DataTrack.Audio
{
    internal class AudioTrackPlayer : IDisposable
    {
        private WaveOutEvent _device;
        private RepositoryWaveProvider _waveProvider;
        private readonly Timer _synchronizationTimer;
        private readonly IFrequencyDataTrackRepository _repository;
        private TrackClock _clock;
        /// <summary>
        /// Speed factor, always greater than zero after Play. It multiplies the output sample rate
        /// and converts device time back into data time.
        /// </summary>
        private double _playbackSpeed;
        /// <summary>
        /// Clock time at the start of Play minus the track offset, i.e. where in the data playback
        /// started. It can be negative, which gives leading silence.
        /// </summary>
        private TimeSpan _deviceOffset;
        private TimeSpan _trackOffset;
        private bool _muted;
        private readonly double _scale;

        public bool Muted
        {
            get => _muted;
            set
            {
                // Applied at once only if a device exists; Play reapplies it to each new device.
                _muted = value;
                if (_device != null)
                    _device.Volume = value ? 0 : 1;
            }
        }

        public AudioTrackPlayer(IFrequencyDataTrackRepository repository, double scale)
        {
            _synchronizationTimer = new Timer();
            _synchronizationTimer.Elapsed += SynchronizationTimerTick;
            _synchronizationTimer.Interval = 100;

            _scale = scale;
            _repository = repository;
        }

        private void SynchronizationTimerTick(object sender, EventArgs e)
        {
            DispatcherHelper.Invoke(() =>
            {
                // Synchronization runs only while the device is playing and Play received a clock.
                if (_device is { PlaybackState: PlaybackState.Playing } && _clock != null)
                {
                    // Device time is real elapsed time, so multiplying by speed gives data time: 2
                    // s played at speed 1.5 covers 3 s of data.
                    var devicePosition = _device.GetPositionTimeSpan() * _playbackSpeed;

                    var time = devicePosition + _deviceOffset + _trackOffset;
                    // The 0.08 s tolerance keeps small timer and latency jitter from causing
                    // repeated seeks. Negative times are never sent to the clock.
                    if (Math.Abs((_clock.Global.Time - time).TotalSeconds) > 0.08 &&
                        time.TotalSeconds >= 0)
                    {
                        _clock.Global.Seek(time.TotalSeconds);
                    }
                }
            });
        }

        public void Play(double speed, TrackClock clock = null)
        {
            if (speed <= 0)
                throw new ArgumentOutOfRangeException(nameof(speed));

            // Stopped first so a tick cannot read the old device while it is being replaced.
            _synchronizationTimer.Stop();

            _playbackSpeed = speed;

            _device?.Stop();
            _device?.Dispose();
            _device = null;

            _trackOffset = _repository.Offset;
            
            // Example: a 1000 Hz track at speed 1.5 is played at 1500 Hz; the product is truncated
            // to int.
            _waveProvider = new RepositoryWaveProvider(_repository, _scale, (int)(_repository.Frequency * _playbackSpeed));
            _clock = clock;
            _deviceOffset = (_clock?.Global.Time ?? TimeSpan.Zero) - _trackOffset;
            // Example: clock at 10 s with offset 2 s gives 8 s; 8 / 1.5 = 5.333 s at 1500 Hz is
            // sample 8000, which is 8 s of the 1000 Hz data.
            _waveProvider.Seek(_deviceOffset / _playbackSpeed);

            // _device was set to null above, so a fresh device is always created here.
            _device ??= new WaveOutEvent();
            _device.DesiredLatency = 100;
            _device.Volume = Muted ? 0 : 1;
            _device.Init(_waveProvider);
            _device.Play();

            if (_clock != null)
            {
                // Without a clock there is nothing to synchronize, so the timer stays off.
                _synchronizationTimer.Start();
            }
        }

        public void Stop()
        {
            _synchronizationTimer.Stop();
            _device?.Dispose();
            _device = null;
            // Dropping the provider means the next Play builds a new one from the repository's
            // current offset and frequency.
            _waveProvider = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Stop();
                _synchronizationTimer?.Dispose();
            }
        }
    }
}
