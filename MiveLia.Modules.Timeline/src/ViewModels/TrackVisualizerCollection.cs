/*
 * Holds track visualizers and exposes a sorted view ordered first by their tracks' SortOrder, then
 * by each visualizer's position in its track's Visualizers list.
 */
using MiveLia.Modules.Timeline.Api;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace MiveLia.Modules.Timeline.ViewModels
{
    internal class TrackVisualizerCollection : ObservableCollection<ITrackVisualizer>, ITrackVisualizerList
    {
        public ICollectionView Sorted { get; }

        public TrackVisualizerCollection()
        {
            var col = CollectionViewSource.GetDefaultView(this);

            // For any other view type the comparer isn't attached and Sorted keeps the
            // collection's own order.
            if (col is ListCollectionView listView)
            {
                listView.CustomSort = Comparer<ITrackVisualizer>.Create(Compare);
            }

            Sorted = col;
        }


        /// <summary>
        /// Nulls sort first; visualizers of the same track are ordered by their position in that
        /// track's Visualizers list.
        /// </summary>
        static int Compare(ITrackVisualizer x, ITrackVisualizer y)
        {
            if (ReferenceEquals(x,y))
            {
                return 0;
            }
            if (y is null)
            {
                return 1;
            }
            if (x is null)
            {
                return -1;
            }
            if (ReferenceEquals(x.Track, y.Track))
            {
                // Covers a shared track and also the case where both have no track; two trackless
                // visualizers compare equal.
                return x.Track is null ? 0 : x.Track.Visualizers.IndexOf(x).CompareTo(x.Track.Visualizers.IndexOf(y));
            }
            // Visualizers without a track sort ahead of those with one.
            if (y.Track is null)
            {
                return 1;
            }
            if (x.Track is null)
            {
                return -1;
            }

            // Across tracks, track order decides: a track with SortOrder 1 comes before one with
            // 3, whatever the visualizer positions.
            int r = x.Track.SortOrder.CompareTo(y.Track.SortOrder);
            if (r != 0) return r;

            // For different tracks with equal SortOrder, each visualizer's index in its own track
            // breaks the tie.
            int px = x.Track.Visualizers.IndexOf(x);
            int py = y.Track.Visualizers.IndexOf(y);

            return px.CompareTo(py);
        }
    }
}
