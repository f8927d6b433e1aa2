using MiveLia.Track.Context;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Repositories.TrackRepositories
{

  /// <summary>
  /// Sample type for a fixed-rate track. Offset and Frequency are plain properties here and are not
  /// linked to the entity.
  /// </summary>
  public class NumpyDataFileRepository : IndexedRepositoryBase<float[]>,
    IFrequencyDataTrackRepository
  {
    public TimeSpan Offset { get; set; }
    public double Frequency { get; set; }

    public NumpyDataFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
    }
    /// <summary>
    /// Reading and scanning always throw in this type.
    /// </summary>
    public override Span<float[]> Read(int startIndex, int count)
    {
      throw new NotImplementedException();
    }

    protected override void ScanPayloadInternal()
    {
      throw new NotImplementedException();
    }

  }
}
