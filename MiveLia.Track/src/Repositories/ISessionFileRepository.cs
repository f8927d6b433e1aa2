/*
 * Timeline repository that writes itself to a file path supplied at each save.
 */
namespace MiveLia.Track.Repositories;

public interface ISessionFileRepository : ITimelineRepository
{
    void Save(string filePath);
}
