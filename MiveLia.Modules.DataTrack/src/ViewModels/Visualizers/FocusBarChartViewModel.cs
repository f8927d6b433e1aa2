/*
 * Visualizer view model that holds only its owning track, a fixed display name and a Visible flag,
 * which is updated through SetProperty so bindings can follow it.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf;

namespace MiveLia.Modules.DataTrack.ViewModels.Visualizers
{
    internal class FocusBarChartViewModel : BindableTracked, ITrackVisualizer
    {
        private bool _visible;

        public string Name => "Mouse Value Inspector";
        public ITrackViewModel Track { get; }
        public bool Visible
        {
            get => _visible;
            set => SetProperty(ref _visible, value);
        }

        public FocusBarChartViewModel(ITrackViewModel track)
        {
            Track = track;
        }
    }
}
