/*
 * Track repository that takes float data buffers, optionally with time buffers, plus a boolean UI
 * refresh call.
 */
namespace MiveLia.Track.Repositories;

public interface IVirtualRepository : ITrackRepository
{
    void AddData(float[] dataBuf, float[]? timeBuf = null);

    bool UiRefresh();
}
