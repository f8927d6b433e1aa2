using System.Windows.Input;
using MiveLia.Track.Repositories;

namespace MiveLia.Modules.Timeline.Api
{
    /// <summary>
    /// Represents a track with labels of some sort. Allows manipulation of that track via predefined single-label-timepoint
    /// operations as well as adding. This interface is presented by both <see cref="RtmTrackViewModel"/> as well as <see cref="LabelTrackViewModel"/>
    /// to allow for code reuse when implementing various commands.
    /// </summary>
    public interface IEditableLabelTrack : ILabelTrack
    {
        /// <summary>
        /// Command that shows a dialog creating a new single-time labeled point.
        /// </summary>
        ICommand PasteLabelCommand { get;  }

        /// <summary>
        /// Command that shows a dialog creating a new labeled segment.
        /// </summary>
        ICommand NewLabelCommand { get;  }

        /// <summary>
        /// Removes one given label from the track.
        /// </summary>
        bool Remove(ILabel label);

        /// <summary>
        /// Adds a label to the track from a label model
        /// </summary>
        void Add(ILabel label);

        /// <summary>
        /// Adds a single-time labeled point to the track.
        /// </summary>
        void Add(string text, double start, double duration, double confidence, string comment);

        /// <summary>
        /// Signifies that this labeler should add a temporary label with the provided label name and timestamp, starting
        /// from the provided relative clock time.
        /// </summary>
        /// <param name="labelName">The name of the label to add</param>
        /// <param name="startTime">
        /// The relative clock time to start the label at. Relative to the real clock, NOT the media time.
        /// </param>
        void StartLiveLabeling(string labelName, double startTime);

        /// <summary>
        /// Signifies that the given labeler should stop the active live label and modify its end time to the 
        /// given clock time.
        /// </summary>
        /// <param name="endTime">
        /// The relative clock time to stop the label at. Relative to the real clock, NOT the media time.
        /// </param>
        void StopLiveLabeling(double endTime);
    }
}
