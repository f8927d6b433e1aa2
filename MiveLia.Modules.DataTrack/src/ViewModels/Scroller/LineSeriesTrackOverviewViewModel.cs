/*
 * Wraps a track as a timeline overview entry that carries a display index with change
 * notification. It always reports having no display index.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf;

namespace MiveLia.Modules.DataTrack.ViewModels.Scroller
{
    internal class LineSeriesTrackOverviewViewModel : BindableTracked, ITrackOverview
    {
        private int _displayIndex;

        public TrackViewModelBase Track { get; }
        public LineSeriesTrackOverviewViewModel(TrackViewModelBase track)
        {
            Track = track;
        }

        public int DisplayIndex
        {
            get => _displayIndex;
            set => SetProperty(ref _displayIndex, value);
        }

        public bool HasDisplayIndex => false;
    }
}
