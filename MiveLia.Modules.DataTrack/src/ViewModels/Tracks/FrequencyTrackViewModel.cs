/*
 * Presents a fixed-rate track whose samples are float arrays placed after a start offset, and can
 * play it as audio when its shape and rate fit a wave format. Frequency and Offset live in the
 * repository: edits here write through and mark the metadata as modified, and the repository's own
 * change notices are relayed back as property changes. The constructor builds an audio player with
 * the repository's conversion scale and subscribes to the timeline. Play, speed and mute changes
 * on the timeline then start, stop or mute that player. CreatePayload exports a virtual track to
 * WAV or CSV depending on IsAudio, and Dispose unsubscribes and disposes the player.
 */
using System;
using System.ComponentModel;
using NAudio.Wave;
using Prism.Commands;
using MiveLia.Modules.DataTrack.Audio;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;
using MiveLia.Wpf;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks
{
    internal class FrequencyTrackViewModel : DataTrackViewModelBase<float[]>, IFrequencyTrackViewModel
    {
        private readonly IFrequencyDataTrackRepository _dataRepository;
        private readonly AudioTrackPlayer _audioPlayer;
        /// <summary>
        /// Conversion scale taken from the repository when it implements IConversionScale,
        /// otherwise 1.0; the same value goes to the audio player and to the WAV writer.
        /// </summary>
        private Double _scale;

        [Category("Track")]
        [IsReadonlyWhenVirtualTrack]
        [IsReadonlyWhenPlaying]
        public Double Frequency
        {
            get { return _dataRepository.Frequency; }
            set
            {
                // Only a real change marks the metadata as modified, so assigning the current rate
                // again leaves the track clean.
                if (_dataRepository.Frequency != value)
                {
                    _dataRepository.Frequency = value;
                    MetaModified = true;
                }
            }
        }

        [Category("Track")]
        [IsReadonlyWhenVirtualTrack]
        [IsReadonlyWhenPlaying]
        public TimeSpan Offset
        {
            get { return _dataRepository.Offset; }
            set
            {
                if (_dataRepository.Offset != value)
                {
                    _dataRepository.Offset = value;
                    MetaModified = true;
                }
            }
        }

        public FrequencyTrackViewModel(ITimelineViewModel timeline, IFrequencyDataTrackRepository dataRepository, IPropertiesService propertiesService)
            : base(timeline, dataRepository, propertiesService)
        {
            _dataRepository = dataRepository;
            _scale = (_dataRepository as IConversionScale)?.ConversionScale ?? 1.0;
            _audioPlayer = new AudioTrackPlayer(dataRepository, _scale);

            // Removed again in Dispose; the player reacts to the timeline only through this
            // handler.
            Timeline.PropertyChanged += TimelinePropertyChanged;
        }

        private void TimelinePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ITimelineViewModel.SpeedRatio):
                case nameof(ITimelineViewModel.IsPlaying):
                    // A hidden track counts as muted here, so it is stopped when playback starts
                    // or the speed changes.
                    _audioPlayer.Muted = Timeline.AudioMuted || !Visible;
                    // When playing and not muted but the data is not audio, neither Play nor Stop
                    // is called.
                    if (Timeline.IsPlaying && !_audioPlayer.Muted)
                    {
                        if (IsAudio())
                            _audioPlayer.Play(Timeline.SpeedRatio, Clock);
                    }
                    else
                        _audioPlayer.Stop();
                    break;
                case nameof(ITimelineViewModel.AudioMuted):
                    // A mute toggle only updates the flag; it does not look at Visible and does
                    // not start or stop the player.
                    _audioPlayer.Muted = Timeline.AudioMuted;
                    break;
            }
        }

        public bool IsAudio()
        {
            // A missing payload file rules out audio whatever the shape and rate say.
            if (_dataRepository.PayloadFileNotFound)
                return false;
            // Audio needs a single-element shape whose flat value, read as a WaveFormatEncoding,
            // is one of the listed encodings, and a frequency equal to one of the listed rates;
            // for example a PCM shape at 44100 is audio, while the same shape at 44000 is not.
            bool result = _dataRepository.Shape.Count == 1
                          && ((WaveFormatEncoding)_dataRepository.Shape.Flat is
                          WaveFormatEncoding.Pcm or
                          WaveFormatEncoding.Adpcm or
                          WaveFormatEncoding.IeeeFloat or
                          WaveFormatEncoding.Vselp or
                          WaveFormatEncoding.IbmCvsd or
                          WaveFormatEncoding.MuLaw)
                          && _dataRepository.Frequency is 8000 or
                          11025 or
                          16000 or
                          22050 or
                          44100 or
                          48000 or
                          88200 or
                          96000 or
                          176400 or
                          192000;
            return result;
        }

        protected override float[] GetSampleAt(TimeSpan time)
        {
            // An empty track has no sample to return.
            if (DataPoints.Count == 0)
                return null;

            // Example: Offset 2 s, Frequency 100 Hz, time 3.456 s gives (3.456 - 2) * 100 = 145.6,
            // rounded to index 146; times before the offset or past the last point are clamped to
            // the first or last sample.
            int index = (int)Math.Round((time.TotalSeconds - Offset.TotalSeconds) * Frequency);
            if (index < 0)
                index = 0;
            if (index >= DataPoints.Count)
                index = DataPoints.Count - 1;
            return DataPoints[index];
        }

        protected override void OnDataRepositoryPropertyChanged(string propertyName)
        {
            // The base handling runs first, then the repository's Frequency and Offset notices are
            // forwarded under this view model's property names.
            base.OnDataRepositoryPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(IFrequencyDataTrackRepository.Frequency):
                    RaisePropertyChanged(nameof(Frequency));
                    break;
                case nameof(IFrequencyDataTrackRepository.Offset):
                    RaisePropertyChanged(nameof(Offset));
                    break;
            }
        }

        public override void SavePayload()
        {
            // Nothing is written here; saving only clears both modified flags.
            MetaModified = false;
            PayloadModified = false;
        }

        public override void CreatePayload(ITrackEntity entity, ISessionFileContext context, params object[] args)
        {
            // Only virtual repositories produce a payload file; for any other repository this
            // method does nothing.
            if (_dataRepository is IVirtualRepository)
            {
                // Rate, offset and shape are copied onto the entity before either file repository
                // is constructed from it.
                entity.Frequency = _dataRepository.Frequency;
                entity.Offset = _dataRepository.Offset;
                entity.Shape = _dataRepository.Shape;
                if (IsAudio())
                {
                    using WavFileRepository repo = new WavFileRepository(entity, context, _scale);
                    repo.CreatePayload(DataPoints, args);
                }
                else
                {
                    using FixedFrequencyCsvDataFileRepository repo =
                        new FixedFrequencyCsvDataFileRepository(entity, context);
                    repo.CreatePayload(DataPoints, args);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Timeline is checked before unsubscribing.
                if (Timeline != null)
                {
                    Timeline.PropertyChanged -= TimelinePropertyChanged;
                }
                _audioPlayer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
