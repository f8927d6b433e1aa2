/*
 * Selects whether time values are given in seconds or in milliseconds.
 */
namespace MiveLia.Track.Io;

public enum TimeFormat
{
    Seconds,
    Milliseconds,
}
