using Brirotra;

namespace MiveLia.Track.Repositories;

/// <summary>
/// A track of numeric samples with a shape and running statistics.
/// </summary>
public interface IDataTrackRepository : ITrackRepository
{
    Shape Shape { get; }
    IRunningStatistics Statistics { get; }
}
