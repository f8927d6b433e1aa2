/*
 * Declares the timeline service contract and the arguments of its track-creation event. The
 * service exposes track templates, the active timeline and a settable highlighted track, and
 * creates a track view model from a timeline and a repository. CreateTrackEventArgs fixes the
 * timeline and repository at construction. Its ViewModel is the only settable member and starts
 * null.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;

namespace MiveLia.Modules.Timeline.Api
{
    public class CreateTrackEventArgs: EventArgs
    {
        public ITrackRepository TrackRepository { get; }
        public ITimelineViewModel Timeline { get; }
        public ITrackViewModel ViewModel { get; set; }

        public CreateTrackEventArgs(ITimelineViewModel timeline, ITrackRepository repository)
        {
            this.Timeline = timeline;
            TrackRepository = repository;
        }
    }

    public interface ITimelineService : INotifyPropertyChanged
    {
        event EventHandler<CreateTrackEventArgs> OnCreateTrack;

        ObservableCollection<TrackTemplate> TrackTemplates { get; }
        ITimelineViewModel ActiveTimeline { get; }

        ITrackViewModel HighlightTrack { get; set; }
        ITrackViewModel CreateTrack(ITimelineViewModel timeline, ITrackRepository repository);
    }
}
