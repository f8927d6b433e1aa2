/*
 * Track repository backed by a named file that can report whether the file exists.
 */
namespace MiveLia.Track.Repositories;

public interface ILocalTrackRepository : ITrackRepository
{
    string FileName { get; set; }
    bool IsLocal { get; }

    bool PayloadFileExists();
}
