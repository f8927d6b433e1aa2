using System.Collections.Generic;
using System.ComponentModel;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Defines a collection of visualizers for a track.
    /// </summary>
    public interface ITrackVisualizerList : IList<ITrackVisualizer>
    {
        /// <summary>
        /// Gets a filtered view of the collection of visualizers. The filtering
        /// is based on the Visible property, which means this view is a subset of
        /// the visualizers who are set visible.
        /// </summary>
        ICollectionView Sorted { get; }
    }
}
