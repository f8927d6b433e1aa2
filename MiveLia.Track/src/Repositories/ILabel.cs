using System.ComponentModel;

namespace MiveLia.Track.Repositories;

/// <summary>
/// A label with its place on the timeline, in seconds; editors watch it for changes.
/// </summary>
public interface ILabel : ILabelPrimitive, INotifyPropertyChanged
{
    double Start { get; }
    double Duration { get; }

    /// <summary>
    /// Start plus Duration.
    /// </summary>
    double End => Start + Duration;
}
