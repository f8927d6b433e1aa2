/*
 * String constants naming this module's three new-track dialogs and its offset tool dialog. Each
 * is a slash-separated path under the module's own name.
 */
namespace MiveLia.Modules.DataTrack.Constants
{
    internal static class DialogNames
    {
        public const string NewFixedFrequencyTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewFixedFrequencyTrackDialog";
        public const string NewTimestampBeginTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginTrackDialog";
        public const string NewTimestampBeginDurationTrackDialog = "MiveLia/Modules/DataTrack/Dialogs/NewTimestampBeginDurationTrackDialog";

        public const string OffsetToolDialog = "MiveLia/Modules/DataTrack/Dialogs/OffsetToolDialog";
        
    }
}
