/*
 * Serves a WAV payload as per-frame float arrays, one value per channel, through an NAudio reader
 * and stream that stay open between calls until Dispose. ScanPayloadInternal reopens them and
 * stores hash, sample count, rate, channel shape and statistics. TrackInterval starts at Offset
 * and lasts SampleCount divided by Frequency.
 */
using System.Collections.Immutable;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using NAudio.Wave;

namespace MiveLia.Track.Repositories.TrackRepositories;

/// <summary>Track repository for Wav Files.</summary>
public class WavFileRepository : IndexedRepositoryBase<float[]>, IFrequencyDataTrackRepository
{
    private readonly ITrackEntity _entity;
    private readonly IDbContext _context;
    private WaveFormat? _format;
    private WaveFileReader? _reader;
    private Stream? _stream;
    private readonly double _scale;

    /// <param name="scale">Optional scaling value (default 1.0). Use this if you need to change signal level.</param>
    public WavFileRepository(ITrackEntity entity, IDbContext context, double scale = 1d) : base(entity, context)
    {
        _context = context;
        _entity = entity;
        _scale = scale;
        // Without a payload file the reader and format stay null until a scan opens them, and Read
        // needs them.
        if (!PayloadFileNotFound)
        {
            _stream = context.OpenPayloadStream(_entity, false, false);
            _reader = new WaveFileReader(_stream);
            _format = _reader.WaveFormat;
            // The count and frequency saved in the entity give the interval, not the header just
            // read.
            SampleCount = entity.Count;
            UpdateTrackInterval();
        }
    }

    /// <inheritdoc />
    public TimeSpan Offset
    {
        get => _entity.Offset;
        set
        {
            if (_entity.Offset != value)
            {
                _entity.Offset = value;
                UpdateTrackInterval();
                RaisePropertyChanged();
            }
        }
    }

    /// <inheritdoc />
    public double Frequency
    {
        get => _entity.Frequency;
        set
        {
            if (_entity.Frequency != value)
            {
                _entity.Frequency = value;
                UpdateTrackInterval();
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>
    /// Length is SampleCount / Frequency seconds, e.g. 48000 samples at 16000 Hz give 3 seconds;
    /// Frequency 0 gives length 0 instead of an infinite value TimeSpan.FromSeconds would reject.
    /// </summary>
    protected void UpdateTrackInterval()
    {
        TrackInterval = new TimeInterval(
            Offset,
            TimeSpan.FromSeconds(Frequency == 0 ? 0 : ((double)SampleCount) / Frequency));
    }

    protected override void OnSampleCountChanged()
    {
        base.OnSampleCountChanged();
        UpdateTrackInterval();
    }

    /// <inheritdoc />
    public override Span<float[]> Read(int startIndex, int count)
    {
        // Frame index times channels times bytes per sample, e.g. frame 100 of 16-bit stereo
        // starts at 100 × 2 × 16 / 8 = 400.
        var seek = startIndex * _format!.Channels * _format.BitsPerSample / 8;
        _reader?.Seek(seek, SeekOrigin.Begin);

        //check out of bounds
        count = Math.Min(count, SampleCount - startIndex);

        // Count was clamped to the frames left, e.g. SampleCount 1000, startIndex 990 and count 20
        // give 10 frames.
        float[][] union = new float[count][];
        for (var i = 0; i < count; i++)
        {
            // A missing reader or a null frame both end in NullReferenceException.
            union[i] = _reader?.ReadNextSampleFrame() ?? throw new NullReferenceException();
        }

        return new Span<float[]>(union);
    }

    /// <inheritdoc />
    protected override void ScanPayloadInternal()
    {
        // The old reader and stream are released first so the payload is not held open twice.
        if (_reader != null)
        {
            _reader.Dispose();
            _reader = null;
            _stream?.Dispose();
            _stream = null;
        }

        if (PayloadFileNotFound) return;

        _stream = _context.OpenPayloadStream(_entity, false, false);
        _entity.PayloadMd5 = Md5Helper.GetMd5Hash(_stream);
        // Hashing read the stream to its end, so it is rewound before WaveFileReader parses the
        // header.
        _stream.Seek(0, SeekOrigin.Begin);

        _reader = new WaveFileReader(_stream!);
        _format = _reader.WaveFormat;
        SampleCount = (int)_reader.SampleCount;
        Frequency = _format.SampleRate;

        // One channel is named Mono, two are Left and Right, more are numbered, e.g. four give Ch
        // 1 to Ch 4.
        _entity.Shape = new Shape(new Dimension(_format.Channels, "Audio", (_format.Channels switch
        {
            1 => new[] { "Mono" },
            2 => new[] { "Left", "Right" },
            _ => Enumerable.Range(1, _format.Channels).Select(x => $"Ch {x}").ToArray()
        }).ToImmutableList()));

        //scan Statistics
        _reader.Seek(0, SeekOrigin.Begin);
        Statistics ??= new RunningStatistics();
        // Reset on each scan so repeated scans do not accumulate values.
        Statistics.Reset();
        for (var i = 0; i < _reader.SampleCount; i++)
        {
            var x = _reader.ReadNextSampleFrame();
            Statistics.PushRange(x);
        }

        UpdateTrackInterval();
        RaisePropertyChanged(nameof(Shape));
        RaisePropertyChanged(nameof(Statistics));
    }

    /// <inheritdoc />
    public override void CreatePayload(IEnumerable<float[]> values, params object[] args)
    {
        var data = values.ToList();
        base.CreatePayload(data);

        // Quit if no data.
        if (!data.Any()) return;

        // The first WaveFormatEncoding among args picks the format, PCM by default; the first
        // frame sets the channel count.
        var encoding = args.OfType<WaveFormatEncoding>().FirstOrDefault(WaveFormatEncoding.Pcm);
        var channels = data.First().Length;

        switch (encoding)
        {
            case WaveFormatEncoding.Pcm:
                var waveFormat = new WaveFormat((int)Frequency, 16, channels);
                // Samples are interleaved and scaled to 16-bit with saturation: with scale 1, 0.5
                // becomes 16384 and 1.0 becomes 32767.
                var buffer = data.SelectMany(x => x).Select(x => short.CreateSaturating(x * _scale * 32768)).ToArray();
                using (var stream = _context.OpenPayloadStream(_entity, true, true))
                using (var writer = new WaveFileWriter(stream, waveFormat))
                {
                    // The writer is disposed before the stream, which completes the WAV header.
                    writer.WriteSamples(buffer, 0, buffer.Length);
                }

                break;
            case WaveFormatEncoding.IeeeFloat:
                waveFormat = WaveFormat.CreateIeeeFloatWaveFormat((int)Frequency, channels);
                var samples = data.SelectMany(x => x.Select(y => (float)(y * _scale))).ToArray();
                using (var stream = _context.OpenPayloadStream(_entity, true, true))
                using (var writer = new WaveFileWriter(stream, waveFormat))
                {
                    writer.WriteSamples(samples, 0, samples.Length);
                }

                break;
            default:
                // This throws after base.CreatePayload has already received the data.
                throw new ArgumentException($"Unsupported wave format encoding {encoding}.");
        }
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _reader?.Dispose();
            _stream?.Dispose();
        }

        base.Dispose(disposing);
    }
}
