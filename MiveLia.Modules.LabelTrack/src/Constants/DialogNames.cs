/*
 * Holds string keys, one per label-track dialog, each a slash-separated path ending in the
 * dialog's name. They are internal constants, so only code in this assembly can reference them.
 */
namespace MiveLia.Modules.LabelTrack.Constants
{
  internal static class DialogNames
  {
    public const string LabelPropertiesDialog = "MiveLia/Modules/LabelTrack/Dialogs/LabelPropertiesDialog";
    public const string CloneTrackDialog = "MiveLia/Modules/LabelTrack/Dialogs/CloneTrackDialog";
    public const string NewLabelDialog = "MiveLia/Modules/LabelTrack/Dialogs/NewLabelDialog";
    public const string NewLabelTrackDialog = "MiveLia/Modules/LabelTrack/Dialogs/NewLabelTrackDialog";
    public const string NewPredictionsLabelTrackDialog = "MiveLia/Modules/LabelTrack/Dialogs/NewPredictionsLabelTrackDialog";
    public const string OffsetToolDialog = "MiveLia/Modules/LabelTrack/Dialogs/OffsetToolDialog";
  }
}
