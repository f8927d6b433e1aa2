using System;
using System.Collections.Generic;
using System.IO;

using NAudio.Wave;

namespace Brirotra.Natrix.Extra.Data
{
    /// <summary>
    /// Loads and wrapps a WavFile.
    /// </summary>
    public class WavFile : IReadOnlyCollection<TimeCoded<float[]>>
    {
        /// <summary>
        /// Filled only by Read when the full file is loaded, one entry per frame in file order.
        /// </summary>
        private List<TimeCoded<float[]>> _dataPoints = new List<TimeCoded<float[]>>();

        /// <summary>
        /// Number of samples
        /// </summary>
        public int Count { get; private set; }
        /// <summary>
        /// The sample rate of the wav file.
        /// </summary>
        public uint SampleRate { get; private set; }

        /// <summary>
        /// The number of channels of the wav file.
        /// </summary>
        public int NumChannels { get; private set; }

        /// <summary>
        /// The number of bits per sample of the wav file. Will always be 8 or 16 bits for PCM.
        /// </summary>
        public int BitsPerSample { get; private set; }

        /// <summary>
        /// Reads a stream and extracts a WavFile. Only IeeeFloat and PCM is supported as format. Only 16 and 8 bits per sample is supported for PCM. The number of channels can be defined but the output will in any case by always float.
        /// </summary>
        public static WavFile Read(Stream stream, bool onlyHeader)
        {
            var ret = new WavFile();
            using (var wav = new WaveFileReader(stream))
            {
                var wavFormat = wav.WaveFormat;
                switch (wavFormat.Encoding)
                {
                    case WaveFormatEncoding.Pcm:
                    case WaveFormatEncoding.IeeeFloat:
                        ret.NumChannels = wavFormat.Channels;
                        ret.SampleRate = (uint)wavFormat.SampleRate;
                        ret.BitsPerSample = wavFormat.BitsPerSample;
                        if (wavFormat.Encoding == WaveFormatEncoding.Pcm)
                        {
                            // PCM depths other than 8 and 16 are rejected; IeeeFloat passes with
                            // any bit depth.
                            if (ret.BitsPerSample != 16 && ret.BitsPerSample != 8)
                            {
                                throw new FormatException("Unsupported wav file. Only 8 and 16 bit wave files are supported.");
                            }
                        }
                        var sampleCount = wav.SampleCount;
                        // SampleCount counts frames, not individual channel values, so a stereo
                        // file of 1000 frames gives Count 1000.
                        ret.Count = (int)sampleCount;
                        // With onlyHeader the list stays empty, yet Count still reports the frame
                        // count from the header, so enumeration yields nothing.
                        if (!onlyHeader)
                        {
                            double time = 0;
                            // The frame step is 1/SampleRate seconds, so at 44100 Hz each frame is
                            // about 22.7 microseconds after the previous one, and the first frame
                            // is stamped 0.
                            var delta = 1f / ret.SampleRate;

                            for (int i = 0; i < sampleCount; i++)
                            {
                                // Each frame holds one float per channel, whatever the source
                                // encoding.
                                var sampleFrame = wav.ReadNextSampleFrame();
                                ret._dataPoints.Add(new TimeCoded<float[]>(time, sampleFrame));
                                time += delta;
                            }
                        }
                        break;
                    default:
                        // Any other encoding, including compressed formats, is rejected before a
                        // value is read.
                        throw new FormatException($"Unsupported wav file. Only PCM and IeeeFloat are supported.");
                }
            }

            return ret;
        }

        public IEnumerator<TimeCoded<float[]>> GetEnumerator() => _dataPoints.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
