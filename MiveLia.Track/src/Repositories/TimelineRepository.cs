using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories.TrackRepositories;

namespace MiveLia.Track.Repositories;

/// <summary>
/// A timeline stored in a session file: one track repository per track of the timeline entity,
/// chosen by the track's payload stream format, with payloads next to the session file.
/// </summary>
public class TimelineRepository : ISessionFileRepository
{
    private readonly ITimelineEntity _timeline;
    private readonly ISessionFileContext _context;
    private readonly List<ITrackRepository> _tracks;

    public TimelineRepository(ITimelineEntity timeline, ISessionFileContext context)
    {
        _timeline = timeline;
        _context = context;
        _tracks = timeline.Tracks.Select(CreateTrackRepository).ToList();
    }

    /// <inheritdoc />
    public IEnumerable<ITrackRepository> Tracks => _tracks;

    /// <summary>
    /// A new track entity of this timeline; it is not added to the timeline's tracks.
    /// </summary>
    public ITrackEntity CreateTrackEntity(string name, string fileName, string payloadStreamFormat, TimeCodedType timeCoded, Shape shape, double? frequency = null)
    {
        return new TrackEntity(_timeline)
        {
            Id = Guid.NewGuid(),
            Name = name,
            FileName = fileName,
            PayloadStreamFormat = payloadStreamFormat,
            TimeCoded = timeCoded,
            Shape = shape,
            Frequency = frequency ?? 0,
        };
    }

    /// <inheritdoc />
    public ITrackRepository AddNewTrack(string name, string fileName, string payloadStreamFormat, TimeCodedType timeCoded, Shape shape, double? frequency = null)
    {
        var track = CreateTrackEntity(name, fileName, payloadStreamFormat, timeCoded, shape, frequency);
        _timeline.Tracks.Add(track);

        var repository = CreateTrackRepository(track);
        _tracks.Add(repository);
        return repository;
    }

    /// <summary>
    /// Copies the payload of the track stored in sourceTrackFileName to targetTrackFileName and adds
    /// a track of the same format for it.
    /// </summary>
    public ITrackRepository CloneTrack(string sourceTrackFileName, string targetTrackName, string targetTrackFileName, TimeCodedType timeCoded, Shape shape, double? frequency)
    {
        var source = _timeline.Tracks.OfType<ILocalTrackEntity>().First(x => x.FileName == sourceTrackFileName);
        var target = CreateTrackEntity(targetTrackName, targetTrackFileName, source.PayloadStreamFormat, timeCoded, shape, frequency);

        using (var input = _context.OpenPayloadStream(source))
        using (var output = _context.OpenPayloadStream(target, true, true))
        {
            input.CopyTo(output);
        }

        _timeline.Tracks.Add(target);
        var repository = CreateTrackRepository(target);
        repository.ScanPayload();
        _tracks.Add(repository);
        return repository;
    }

    /// <inheritdoc />
    public void Save(string filePath)
    {
        _context.FilePath = filePath;
        _context.UpdateTimeline(_timeline);
    }

    private ITrackRepository CreateTrackRepository(ITrackEntity track) => track.PayloadStreamFormat switch
    {
        PayloadStreamFormats.AudioWav => new WavFileRepository(track, _context),
        PayloadStreamFormats.DataCsv when track.TimeCoded == TimeCodedType.FixedFrequency => new FixedFrequencyCsvDataFileRepository(track, _context),
        PayloadStreamFormats.DataCsv => new CsvDataFileRepository(track, _context),
        PayloadStreamFormats.DataNpy => new NumpyDataFileRepository(track, _context),
        PayloadStreamFormats.LabelCsv => new CsvLabelFileRepository(track, _context),
        PayloadStreamFormats.VideoMp4 => new VideoFileRepository(track, _context),
        _ => throw new NotSupportedException($"Track format '{track.PayloadStreamFormat}' is not supported in a timeline."),
    };
}
