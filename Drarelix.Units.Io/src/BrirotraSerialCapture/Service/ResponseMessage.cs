/*
 * Two immutable replies: an error carrying message text, and an empty success marker.
 */
namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public record ErrorMessage(string Message);
    public record OkMessage();
}
