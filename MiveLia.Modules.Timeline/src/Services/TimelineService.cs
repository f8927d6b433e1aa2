using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Modules.Timeline.ViewModels;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Repositories;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace MiveLia.Modules.Timeline.Services
{
    /// <summary>
    /// Follows the active document to expose its timeline, and owns the single highlighted track
    /// and track creation.
    /// </summary>
    internal class TimelineService : BindableBase, ITimelineService
    {
        #region Member variables

        private IDocumentService _documentService;
        private IPropertiesService _propertiesService;
        private ITimelineViewModel? _activeTimeline;
        private ITrackViewModel? _highlightTrack;

        #endregion

        #region Events

        public event EventHandler<CreateTrackEventArgs> OnCreateTrack;

        #endregion

        #region Constructor

        public TimelineService(IDocumentService documentService, IPropertiesService propertiesService)
        {
            _documentService = documentService;
            _propertiesService = propertiesService;
            _documentService.PropertyChanged += DocumentService_PropertyChanged;

            TrackTemplates = new ObservableCollection<TrackTemplate>();
        }

        #endregion

        #region ITimelineService implementation

        /// <summary>
        /// Returns a list of templates shown in the timeline toolbar dropdown button for creating new tracks.
        ///
        /// DEPRECATED, use CreateTrack instead. This should be able to handle all necessary track instantiations.
        /// </summary>
        public ObservableCollection<TrackTemplate> TrackTemplates { get; }

        /// <inheritdoc />
        public ITimelineViewModel? ActiveTimeline
        {
            get => _activeTimeline;
            set => SetProperty(ref _activeTimeline, value);
        }

        /// <inheritdoc/>
        public ITrackViewModel? HighlightTrack
        {
            get => _highlightTrack;
            set
            {
                // Assigning the same track again is ignored, so its Highlight flag is not toggled
                // and no PropertyChanged is raised.
                if (_highlightTrack != value)
                {
                    //If current HighlightTrack is other than null lets reset its highlight state
                    if (_highlightTrack != null)
                    {
                        // The previous track's Highlight is cleared before the new one is set, so
                        // at most one track managed here is highlighted at a time.
                        _highlightTrack.Highlight = false;
                    }
                    //If new highlight track is other than null lets set highlight state
                    if (value != null)
                    {
                        value.Highlight = true;
                    }

                    SetProperty(ref _highlightTrack, value);
                }
            }
        }

        /// <summary>
        /// Raises OnCreateTrack so a subscriber can build the view model; if no handler sets
        /// args.ViewModel, null is returned and no lock host or clock registration happens.
        /// </summary>
        public ITrackViewModel? CreateTrack(ITimelineViewModel timeline, MiveLia.Track.Repositories.ITrackRepository repository)
        {
            var args = new CreateTrackEventArgs(timeline, repository);
            OnCreateTrack?.Invoke(this, args);

            if (args.ViewModel != null)
            {
                // Lock host registration comes before the clock registration, so the track is
                // known to the properties service even if it never gets a clock.
                _propertiesService.RegisterLockHost(args.ViewModel);
                args.ViewModel.RegisterTimelineWithClockService();
            }

            return args.ViewModel;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// DocumentService event handler for PropertyChanged. Is triggered when ActiveDocument is changed.
        /// </summary>
        private void DocumentService_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ActiveDocument changes matter; any other document service property is ignored.
            if (e.PropertyName == nameof(_documentService.ActiveDocument))
            {
                //Test for null is needed, becaues ActiveDocument can become null, if last document is closed.
                if (_documentService.ActiveDocument is ITimelineDocument document)
                {
                    ActiveTimeline = document.Timeline;
                }
                else
                {
                    // A document that is not an ITimelineDocument also clears ActiveTimeline, not
                    // only a closed last document.
                    ActiveTimeline = null;
                }
            }
        }

        #endregion
    }
}
