/*
 * Holds the string key that names the new video track dialog.
 */
namespace MiveLia.Modules.VideoTrack.Constants
{
    internal class DialogNames
    {
        public const string NewVideoTrackDialog = "MiveLia/Modules/VideoTrack/Dialogs/NewVideoTrackDialog";
    }
}
