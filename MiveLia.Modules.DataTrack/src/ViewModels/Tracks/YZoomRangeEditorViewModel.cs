/*
 * Holds the state for editing a vertical zoom: an outer MinMax range and a visible range, both
 * bindable through Prism change notification. The visible range can be set whole or one endpoint
 * at a time, and each endpoint setter rebuilds the whole range.
 */
using System;
using Brirotra;
using Prism.Mvvm;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks
{
    [Serializable]
    public class YZoomRangeEditorViewModel : BindableBase, ICloneable
    {
        #region Fields
        private ValueRange _minMax;
        private ValueRange _visibleRange;
        #endregion  

        #region Bindable report properties
        public ValueRange MinMax 
        {
            get => _minMax;
            set => SetProperty(ref _minMax, value);
        }

        public ValueRange VisibleRange 
        {
            get => _visibleRange;
            set
            {
                // The callback runs only when SetProperty finds a changed value, so bindings to
                // both endpoint properties refresh whenever the range changes.
                SetProperty(ref _visibleRange, value, () =>
                {
                    RaisePropertyChanged(nameof(VisibleRangeBegin));
                    RaisePropertyChanged(nameof(VisibleRangeEnd));
                });
            }
        }

        public double VisibleRangeBegin {
            // Pairs the new begin with the current end and routes through VisibleRange, so its
            // change notifications apply.
            set => VisibleRange = ValueRange.MinMax(value, _visibleRange.End);
            get => _visibleRange.Begin; 
        }

        public double VisibleRangeEnd {
            set => VisibleRange = ValueRange.MinMax(_visibleRange.Begin, value);
            get => _visibleRange.End;
        }

        #endregion

        public YZoomRangeEditorViewModel()
        {
        }

        public YZoomRangeEditorViewModel(ValueRange minMax, ValueRange visibleRange)
        {
            MinMax = minMax;
            VisibleRange = visibleRange;
        }

        public object Clone()
        {
            // Passes the current ranges to the two-argument constructor, which sets them through
            // the notifying setters.
            return new YZoomRangeEditorViewModel(MinMax, VisibleRange);
        }
    }
}
