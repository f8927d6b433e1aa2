namespace MiveLia.Modules.Timeline.Constants;

/// <summary>
/// Contains constant strings for names/keys of module dialogs.
/// Use them as keys for registrating a dialog at <see cref="DialogService.DialogRegistry"/>
/// and retrieving a dialog from it.
/// </summary>
internal static class DialogNames
{
#pragma warning disable CA1707 // Identifiers should not contain underscores
#pragma warning disable SA1310 // Field names should not contain underscore

    /// <summary>
    /// The key used both to register this dialog and to look it up; both sides must use the same
    /// string.
    /// </summary>
    public const string NewTrackBrowserDialog = "MiveLia/Modules/Timeline/Dialogs/NewTrackBrowserDialog";

    /// <summary>
    /// The same key has to be used for registration and retrieval, so a change here affects both
    /// ends.
    /// </summary>
    public const string SaveInMemoryTimelineDialog = "MiveLia/Modules/Timeline/Dialogs/SaveInMemoryTimelineDialog";


#pragma warning restore SA1310 // Field names should not contain underscore
#pragma warning restore CA1707 // Identifiers should not contain underscores
}
