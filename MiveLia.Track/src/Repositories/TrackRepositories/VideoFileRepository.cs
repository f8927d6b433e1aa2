/*
 * Serves a video payload as a track: scanning hashes the file, reads its duration with TagLib and
 * rebuilds TrackInterval to start at the entity Offset with that length. Changing Offset rebuilds
 * the interval the same way.
 */
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Repositories.TrackRepositories;

/// <summary>Track repository for video files.</summary>
public class VideoFileRepository : TrackRepositoryBase, IVideoTrackRepository
{
    /// <summary>
    /// Own references to the entity and context, since the base class keeps its copies private.
    /// </summary>
    private readonly ITrackEntity _entity;

    private readonly IDbContext _context;

    private RotationAngle _orientation;

    /// <inheritdoc />
    public RotationAngle Orientation
    {
        get => _orientation;
        set => SetProperty(ref _orientation, value);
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
                TrackInterval = new TimeInterval(_entity.Offset, _entity.Length);
                RaisePropertyChanged();
            }
        }
    }

    /// <summary>Initializes a new instance of the <see cref="VideoFileRepository" /> class.</summary>
    public VideoFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
        _entity = entity;
        _context = context;
    }

    /// <inheritdoc />
    protected override void ScanPayloadInternal()
    {
        // A missing payload leaves the stored hash and length unchanged.
        if (PayloadFileNotFound) return;

        using (var inStream = _context.OpenPayloadStream(_entity, false, false))
        {
            _entity.PayloadMd5 = Md5Helper.GetMd5Hash(inStream);
        }

        using var tag = TagLib.File.Create(_context.TryGetPayloadUri(_entity)!.LocalPath);
        var duration = tag.Properties.Duration;
        _entity.Length = duration;
        // The base setter writes this interval's Begin, the Offset, back to the entity.
        TrackInterval = new TimeInterval(_entity.Offset, _entity.Length);
    }
}
