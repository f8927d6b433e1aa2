namespace MiveLia.Track.Repositories;

/// <summary>
/// A label with its place on the timeline, in seconds.
/// </summary>
public interface ILabel : ILabelPrimitive
{
    double Start { get; }
    double Duration { get; }

    /// <summary>
    /// Start plus Duration.
    /// </summary>
    double End => Start + Duration;
}
