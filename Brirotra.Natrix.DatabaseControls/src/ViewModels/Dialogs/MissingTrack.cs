namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// A track that a database session has and the merge folder does not supply for it.
    /// </summary>
    public class MissingTrack
    {
        public string SessionName { get; }

        public string TrackName { get; }

        public MissingTrack(string sessionName, string trackName)
        {
            SessionName = sessionName;
            TrackName = trackName;
        }
    }
}
