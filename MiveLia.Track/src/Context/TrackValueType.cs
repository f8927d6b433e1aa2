/*
 * Lists the kinds of value a track holds: none, 32-bit floats or labels.
 */
namespace MiveLia.Track.Context;

public enum TrackValueType
{
    None,
    Float32,
    Label,
}
