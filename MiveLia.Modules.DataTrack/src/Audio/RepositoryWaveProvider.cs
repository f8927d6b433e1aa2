/*
 * Presents repository samples to NAudio as a mono 32-bit IEEE float stream, turning each
 * multi-value repository sample into one float: the average of its values times the scale.
 * SampleIndex is the read cursor, which Seek sets and which may be negative. Read writes silence
 * for negative positions, then data, and returns fewer bytes than requested once the repository
 * runs out.
 */
using MiveLia.Modules.DataTrack.Controls.Plots;
using MiveLia.Track.Repositories;
using System;
using System.Linq;
using NAudio.Utils;
using NAudio.Wave;

namespace MiveLia.Modules.DataTrack.Audio
{
    internal class RepositoryWaveProvider : IWaveProvider
    {
        private readonly IFrequencyDataTrackRepository _repository;
        private readonly double _scale;

        public WaveFormat WaveFormat { get; }

        public int SampleIndex { get; set; }

        public RepositoryWaveProvider(IFrequencyDataTrackRepository repository, double scale, int? playbackFrequency = null)
        {
            _repository = repository;
            _scale = scale;

            // A given playback frequency overrides the repository's; otherwise the repository
            // frequency is truncated to int.
            var sampleRate = playbackFrequency ?? (int)repository.Frequency;
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, 1);
        }

        public void Seek(TimeSpan time)
        {
            // Negative times give negative indexes, which Read turns into leading silence: -0.5 s
            // at 1000 Hz is index -500.
            SampleIndex = (int)Math.Floor(WaveFormat.SampleRate * time.TotalSeconds);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;

            if (offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            if ((offset + count) > buffer.Length)
                throw new ArgumentOutOfRangeException(nameof(buffer), "Given target buffer is not big enough.");

            // For this mono float format this is 32 * 1 / 8 = 4 bytes per sample.
            var sampleSize = WaveFormat.BitsPerSample*WaveFormat.Channels/8;

            if ((count % sampleSize) != 0)
            {
                throw new ArgumentException($"Given byte count must have a factor of sample size ({sampleSize} bytes).");
            }

            var requestedSamples = count / sampleSize;
            var maxSampleIndex = SampleIndex;

            // Fill beginning with zeroes.
            if (maxSampleIndex < 0)
            {
                // Example: cursor at -3 with 10 samples requested writes 3 zero samples, leaving 7
                // for data starting at index 0.
                var nZeroSamples = Math.Min(requestedSamples, -maxSampleIndex);
                var nZeroBytes = nZeroSamples * sampleSize;
                Array.Clear(buffer, offset, nZeroBytes);
                offset += nZeroBytes;
                maxSampleIndex += nZeroSamples;
                requestedSamples -= nZeroSamples;
            }

            if (maxSampleIndex >= 0 && requestedSamples > 0)
            {
                // Clipped to the samples left in the repository; zero or less means the end was
                // reached and no data is written.
                var nDataSamples = Math.Min(requestedSamples, _repository.SampleCount - maxSampleIndex);
                if (nDataSamples > 0)
                {
                    var repositoryData = _repository.Read(maxSampleIndex, nDataSamples);

                    for (var i = 0; i < nDataSamples; ++i)
                    {
                        var y = (float)(repositoryData[i].Average(x => x) * _scale);
                        BitConverter.GetBytes(y).CopyTo(buffer, offset);
                        offset += sizeof(float);
                    }

                    maxSampleIndex += requestedSamples;
                    requestedSamples -= nDataSamples;
                }
            }
            SampleIndex = maxSampleIndex;
            // Returns only the bytes actually written: with 10 requested and 4 available, 6 remain
            // unfilled and 40 - 24 = 16 bytes are reported.
            return count - requestedSamples*sampleSize;
        }
    }
}
