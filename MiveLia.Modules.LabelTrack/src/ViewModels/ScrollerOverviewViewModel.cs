/*
 * Overview entry for a label track that keeps the track and a display index, and raises a change
 * notification whenever the index changes.
 */
using MiveLia.Modules.Timeline.Api;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels
{
    internal class ScrollerOverviewViewModel : BindableBase, ITrackOverview
    {
        public ILabelTrack Track { get; }

        public ScrollerOverviewViewModel(ILabelTrack track)
        {
            Track = track;
        }

        #region ITrackOverview Members

        private int _displayIndex;
        public int DisplayIndex 
        {
            get { return _displayIndex; }
            // SetProperty raises PropertyChanged only when the value actually differs.
            set { SetProperty(ref _displayIndex, value); }
        }

        /// <summary>
        /// Always true, so this overview always takes part in display ordering.
        /// </summary>
        public bool HasDisplayIndex { get { return true; } }

        #endregion
    }
}
