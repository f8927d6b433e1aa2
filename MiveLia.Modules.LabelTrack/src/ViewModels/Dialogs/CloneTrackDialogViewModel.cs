/*
 * Runs the dialog that copies an existing label track under a new name. Prism passes the source
 * track's name, file, time coding and shape to DialogOpened. DialogOpened also proposes a name and
 * a payload file that does not clash with a file already on disk. OnAcceptDialog then validates
 * the user's choices, asks the timeline to clone the source file into the new payload, and scans
 * it.
 */
using System;
using System.IO;
using System.Linq;
using Brirotra;
using Brirotra.Io;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using Prism.Dialogs;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class CloneTrackDialogViewModel : CreateTrackViewModelBase
{
    /// <summary>
    /// Shows every validation and failure message raised by OnAcceptDialog.
    /// </summary>
    private readonly ISystemDialogService _systemDialogService;
    private string _srcTrackName;
    private string _srcTrackFileName;
    private Shape _srcTrackShape;
    private TimeCodedType _srcTrackTimeCodedType;
    /// <summary>
    /// Appended to every payload file name proposed in DialogOpened.
    /// </summary>
    public override string PayloadFileExtension => ".label";

    public CloneTrackDialogViewModel(ISystemDialogService systemDialogService) : base()
    {
        _systemDialogService = systemDialogService;
        Title = "Clone Label Track";
    }

    protected override void OnAcceptDialog()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            _systemDialogService.ShowErrorDialog(
                "Track name required. Please supply a name and try again.");
            return;
        }

        // The comparison is ordinal and ignores case, so "Labels" clashes with an existing
        // "labels".
        if (Timeline.Tracks.Any(x => string.Compare(x.Name, Name, StringComparison.OrdinalIgnoreCase) == 0))
        {
            _systemDialogService.ShowErrorDialog(
                "Track names must be unique. Please supply a unique name and try again.");
            return;
        }

        if (string.IsNullOrWhiteSpace(PayloadFile))
        {
            _systemDialogService.ShowErrorDialog(
                "Payload file required. Please supply a file and try again");
            return;
        }

        // Clone track
        try
        {
            // The source file, time coding and shape come from the dialog parameters captured in
            // DialogOpened; the name and payload file are the user's current values.
            var track = Timeline.CloneTrack(_srcTrackFileName, Name, PayloadFile,
                _srcTrackTimeCodedType, _srcTrackShape);
            track.ScanPayload();
        }
        catch (Exception ex)
        {
            _systemDialogService.ShowErrorDialog(ex.Message);
        }

        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    private bool NewPayloadFileExist()
    {
        // ResolveFullPath returns null when the path or the timeline directory is blank, and
        // File.Exists(null) is false, so in that case the loop in DialogOpened stops at its first
        // candidate.
        return File.Exists(ResolveFullPath(PayloadFile));
    }

    protected override void DialogOpened(Prism.Dialogs.IDialogParameters parameters)
    {
        _srcTrackName = parameters.GetValue<string>("SourceTrackName");
        _srcTrackTimeCodedType = parameters.GetValue<TimeCodedType>("SourceTrackTimeCodedType");
        _srcTrackShape = parameters.GetValue<Shape>("SourceTrackShape");
        _srcTrackFileName = parameters.GetValue<string>("SourceTrackFileName");
        // Timeline is set before the loop because ResolveFullPath reads its directory.
        Timeline = parameters.GetValue<Timeline.Api.ITimelineViewModel>("Timeline");

        // For a source named "Speech", idx 0 gives "Copy of Speech" and "copy-of-Speech.label",
        // and idx 1 gives "Copy 1 of Speech" and "copy-1-of-Speech.label". The loop stops at the
        // first file that does not exist on disk, or after 1000 tries, keeping the last candidate.
        // Only the file is checked here; the name is checked against existing tracks on accept.
        int idx = 0;
        do
        {
            Name = "Copy" + (idx == 0 ? "" : $" {idx}") + " of " + _srcTrackName;
            PayloadFile = $"copy-{(idx == 0 ? "" : idx + "-")}of-{_srcTrackName}" + PayloadFileExtension;
            idx++;
        } while (NewPayloadFileExist() && idx < 1000);
    }
}
