using System.Collections.Generic;
using System.ComponentModel;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// A specialized collection of track view models that represents an ordered
    /// list of tracks. Used to bind to UI lists.
    /// </summary>
    /// <remarks>
    /// The order of tracks is determined by a sort-order value that is unique for
    /// each track. This value is also persisted when saving/restoring timeline
    /// configurations. The track list supports moving tracks up or down using the
    /// <see cref="MoveUp(ITrackViewModel)"/> and <see cref="MoveDown"/> methods.
    /// </remarks>
    public interface ITrackList : IList<ITrackViewModel>
    {
        /// <summary>
        /// Gets a collection view that represents a sorted view of the collection
        /// based on the track positions in the timeline. The collection view is a
        /// live view, meaning changes to the collection automatically update the
        /// sorting.
        /// </summary>
        ICollectionView Sorted { get; }

        /// <summary>
        /// Moves the specified track up one position in the track list.
        /// </summary>
        void MoveUp(ITrackViewModel item);

        /// <summary>
        /// Moves the specified track down one position in the track list.
        /// </summary>
        void MoveDown(ITrackViewModel item);
    }

}
