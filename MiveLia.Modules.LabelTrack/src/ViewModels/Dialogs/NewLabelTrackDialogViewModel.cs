/*
 * Drives the dialog for a new label track backed by a CSV label file. PreviewPayload reports
 * whether the chosen file already exists. OnAcceptDialog validates the name and file, writes an
 * empty label file when none exists, registers the track with the timeline, and scans its payload.
 */
using System;
using System.IO;
using System.Linq;
using Brirotra.Io;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Io;
using Prism.Dialogs;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class NewLabelTrackDialogViewModel : CreateNewTrackViewModelBase
{
    private readonly ISystemDialogService _systemDialogService;

    public NewLabelTrackDialogViewModel(ISystemDialogService dialogService) : base(dialogService)
    {
        _systemDialogService = dialogService;
        Title = "Add New Label Track";
    }

    public override string PayloadFileExtension => ".label";
    /// <summary>
    /// Offers .csv and .label files; the base class adds an "All files" entry.
    /// </summary>
    public override string PayloadFileFilter => "CSV file (*.csv;*.label)|*.csv;*.label";

    protected override void PreviewPayload()
    {
        // The result goes to InfoMessage rather than ErrorMessage, so it never disables Accept.
        string payloadFullPath = ResolveFullPath(PayloadFile);
        if (payloadFullPath != null && File.Exists(payloadFullPath))
        {
            InfoMessage = "Existing payload file found!";
        }
        else if (!string.IsNullOrWhiteSpace(PayloadFile))
        {
            InfoMessage = "A new empty label file will be created.";
        }
        else
        {
            InfoMessage = null;
        }
    }

    protected override void OnAcceptDialog()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            _systemDialogService.ShowErrorDialog(
                "Track name required. Please supply a name and try again.");
            return;
        }

        if (Timeline.Tracks.Any(x => string.Compare(x.Name, Name, StringComparison.OrdinalIgnoreCase) == 0))
        {
            _systemDialogService.ShowErrorDialog(
                "Track names must be unique. Please supply a unique name and try again.");
            return;
        }

        if (string.IsNullOrWhiteSpace(PayloadFile))
        {
            _systemDialogService.ShowErrorDialog(
                "File name required. Please provide a file name and try again");
            return;
        }

        // Add new track
        string payloadFullPath = ResolveFullPath(PayloadFile);
        // An existing file is used unchanged; only a missing file is created empty.
        if (!string.IsNullOrWhiteSpace(payloadFullPath) && !File.Exists(payloadFullPath))
        {
            // Create empty file
            using (var fs = File.Create(payloadFullPath))
            {
                // Writes an empty label sequence in the CSV label format, so the new track starts
                // with a readable payload.
                CsvLabelFile.Write(fs, Enumerable.Empty<MiveLia.Track.Repositories.ILabel>());
            }
        }

        // Registers the track with the relative payload path, the "labelcsv" format,
        // begin-and-duration timestamps, and a shape of 1.
        var track = Timeline.AddNewTrack(Name, PayloadFile, "labelcsv", Track.Context.TimeCodedType.TimestampBeginDuration, new Brirotra.Shape(1));

        try
        {
            // A failed scan is reported to the user, and the track added above is not removed.
            track.ScanPayload();
        }
        catch (Exception ex)
        {
            _systemDialogService.ShowErrorDialog(ex.Message);
        }

        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }
}
