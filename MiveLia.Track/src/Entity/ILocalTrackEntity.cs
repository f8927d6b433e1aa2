/*
 * Track entity whose payload is located through the file name in FileName.
 */
namespace MiveLia.Track.Entity;

public interface ILocalTrackEntity : ITrackEntity
{
    string FileName { get; set; }
}
