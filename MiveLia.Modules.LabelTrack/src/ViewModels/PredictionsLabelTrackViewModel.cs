/*
 * Track view model for prediction data held in an indexed repository of T, exposing a threshold
 * and the timeline's active label in the property grid. SavePayload writes nothing, so edits on
 * this track are never saved through it.
 */
using System.ComponentModel;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;

namespace MiveLia.Modules.LabelTrack.ViewModels
{
    internal class PredictionsLabelTrackViewModel<T> : TrackViewModelBase
    {
        private readonly IIndexedTrackRepository<T> _dataRepository;
        

        [DisplayName("Threshold")]
        [Category("Labels")]
        [Description("The threshold to use when generating labels.")]
        public float Threshold { get; set; }

        [DisplayName("Active")]
        [Category("Labels")]
        public ILabel ActiveLabel
        {
            // Forwards to the timeline, like the base label track class.
            get => Timeline.ActiveLabel;
            set => Timeline.ActiveLabel = value;
        }

        public PredictionsLabelTrackViewModel(ITimelineViewModel timeline, IIndexedTrackRepository<T> dataRepository, IPropertiesService propertiesService) : base(timeline, dataRepository, propertiesService)
        {
            _dataRepository = dataRepository;
        }

        public override bool CanResize => false;

        public override void SavePayload()
        {
        }


    }
}
