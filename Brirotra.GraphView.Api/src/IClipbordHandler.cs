/*
 * Copy or cut requests return nothing; data arrives through ClipboardDataAvailable, and Paste
 * places data at a Point.
 */
namespace Brirotra.GraphView.Api;

public enum RequestClipboardDataReason
{
    Copy,
    Cut
}

public interface IClipbordHandler
{
    void RequestClipboardData(RequestClipboardDataReason reason);
    event Action<ClipboardData> ClipboardDataAvailable;

    IEnumerable<string> SupportedFormats { get; }

    void Paste(ClipboardData data, Point position);
}
