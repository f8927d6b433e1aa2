namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// A contract for visualizers in a timeline.
    /// </summary>
    public interface ITrackVisualizer
    {
        /// <summary>
        /// Gets the name of the visualizer.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the track model of the host track.
        /// </summary>
        ITrackViewModel Track { get; }
        /// <summary>
        /// The filtered Sorted view of ITrackVisualizerList includes only visualizers with this
        /// set, so toggling it changes that view's membership.
        /// </summary>
        bool Visible { get; set; }
    }
}
