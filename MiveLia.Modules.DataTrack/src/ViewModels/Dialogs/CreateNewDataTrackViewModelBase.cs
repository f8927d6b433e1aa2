/*
 * Holds the shared logic for the dialogs that add a data-backed track to a timeline.
 * OnDialogOpened must run first, because it supplies the timeline, the template and the name
 * prefix, and every path is resolved against Timeline.DirectoryPath. While the user edits Name, a
 * derived payload file name follows it, and each PayloadFile change runs PreviewPayload to check
 * that the file exists. On accept, a subclass passes its TimeCodedType to OnAcceptDialog. That
 * method validates the input, creates the track with a payload format chosen by file extension,
 * scans the payload and closes with OK, deleting the track again if anything throws.
 */
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using static MiveLia.Shell.Api.Services.Services;
using MiveLia.Track.Context;
using Brirotra;
using Brirotra.Io;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace MiveLia.Modules.DataTrack.ViewModels.Dialogs
{
    internal abstract class CreateNewDataTrackViewModelBase : BindableBase, IDialogAware
    {
        private string _title;
        private readonly ISystemDialogService _dialogService;
        private string _name;
        private string _payloadFile;
        private string _namePrefix;
        private string _errorMessage;
        private string _infoMessage;

        /// <summary>
        /// Absolute path of the payload last checked by PreviewPayload, or null when PayloadFile or
        /// the timeline directory is blank. Subclasses read it after calling the base
        /// PreviewPayload.
        /// </summary>
        protected string _fullPayloadFilePath;

        public CreateNewDataTrackViewModelBase(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            // The accept command re-evaluates CanAccept whenever Name, PayloadFile or ErrorMessage
            // changes.
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, CanAccept).ObservesProperty(() => Name).ObservesProperty(() => PayloadFile).ObservesProperty(() => ErrorMessage);
            BrowsePayloadCommand = new DelegateCommand(OnBrowsePayload);
        }

        public abstract string PayloadFileFilter { get; }
        public abstract string PayloadFileExtension { get; }

        protected abstract void OnAcceptDialog();

        protected virtual bool CanAccept()
        {
            // InfoMessage does not block accepting; a missing file is caught again in
            // OnAcceptDialog.
            return !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(PayloadFile) && string.IsNullOrWhiteSpace(ErrorMessage);
        }

        protected void OnAcceptDialog(TimeCodedType timeCodedType)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                _dialogService.ShowErrorDialog("Track name required. Please supply a name and try again.");
                return;
            }

            // Names are compared ignoring case, so "Track1" is rejected when "track1" exists.
            if (Timeline.Tracks.Any(x => string.Compare(x.Name, Name, StringComparison.OrdinalIgnoreCase) == 0))
            {
                _dialogService.ShowErrorDialog("Track names must be unique. Please supply a unique name and try again.");
                return;
            }

            // The file's existence is checked against the timeline directory, but the relative
            // PayloadFile is what is handed to the new track.
            if (string.IsNullOrWhiteSpace(PayloadFile) || !File.Exists(ResolveFullPath(PayloadFile)))
            {
                _dialogService.ShowErrorDialog("Payload file required. Please supply a file and try again");
                return;
            }

            ITrackViewModel track = null;
            try
            {
                // The extension is lower-cased, so "run.CSV" matches. .csv and .data share one
                // payload format, and .wav is accepted only for fixed-frequency tracks.
                switch (Path.GetExtension(PayloadFile)?.ToLower())
                {
                    case ".csv":
                    case ".data":
                        track = Timeline.AddNewTrack(Name, PayloadFile, "datacsv", timeCodedType, new Shape(1), Frequency);
                        break;
                    case ".wav":
                        if (timeCodedType != TimeCodedType.FixedFrequency)
                        {
                            _dialogService.ShowErrorDialog("A wav file can only be used as payload for a Fixed Frequency track.");
                            return;
                        }

                        track = Timeline.AddNewTrack(Name, PayloadFile, "audiowav", timeCodedType, new Shape(1), Frequency);
                        break;
                    case ".npy":
                        track = Timeline.AddNewTrack(Name, PayloadFile, "datanpy", timeCodedType, new Shape(1), Frequency);
                        break;
                    default:
                        var supportedFormats = timeCodedType == TimeCodedType.FixedFrequency ? "csv, data, wav and numpy." : "csv, data and numpy.";
                        _dialogService.ShowErrorDialog($"Unsupported file format. Supported file formats are: {supportedFormats}");
                        return;
                }

                // The scan runs after the track has been added, so if it throws, the catch block
                // deletes the track through its own command and then shows the exception message.
                track.ScanPayload();
            }
            catch (Exception ex)
            {
                track?.DeleteTrackCommand.Execute(null);
                SystemDialogService.ShowErrorDialog(ex.Message);
                return;
            }

            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        public TrackTemplate Template { get; private set; }

        public ITimelineViewModel Timeline { get; private set; }

        public DelegateCommand CancelDialogCommand { get; set; }

        public DelegateCommand AcceptDialogCommand { get; set; }

        public DelegateCommand BrowsePayloadCommand { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                var previousName = _name;
                if (SetProperty(ref _name, value))
                {
                    // Replaces the payload name only while it is blank or still equals the one
                    // derived from the old name. With prefix "p_" and extension ".data", renaming
                    // "a" to "ab" turns "p_a.data" into "p_ab.data", but a user-chosen "x.csv" is
                    // kept.
                    if (string.IsNullOrWhiteSpace(PayloadFile) || PayloadFile == $"{_namePrefix}{previousName}{PayloadFileExtension}")
                    {
                        PayloadFile = $"{_namePrefix}{value}{PayloadFileExtension}";
                    }
                }
            }
        }

        public string PayloadFile
        {
            get => _payloadFile;
            set
            {
                if (SetProperty(ref _payloadFile, value))
                {
                    PreviewPayload();
                }
            }
        }

        protected virtual void PreviewPayload()
        {
            var fullPath = ResolveFullPath(PayloadFile);
            // A null path, from a blank file name or a timeline without a directory, clears
            // InfoMessage and resets _fullPayloadFilePath to null.
            if (fullPath != null && !File.Exists(fullPath))
            {
                InfoMessage = "Payload file not found.";
                return;
            }

            _fullPayloadFilePath = fullPath;
            InfoMessage = null;
        }

        private void OnBrowsePayload()
        {
            var initialDirectory = ResolveFullPath(".");
            // The subclass filter gets an extra "All files" entry, and browsing starts in the
            // timeline directory.
            var fileName = _dialogService.ShowOpenFileBrowserDialog($"{PayloadFileFilter}|All files (*.*)|*.*", initialDirectory);
            if (string.IsNullOrWhiteSpace(fileName)) return;
            // The chosen file is stored relative to the timeline directory.
            PayloadFile = GetRelativePath(fileName);

            // Setting Name here does not overwrite the picked file, because it differs from the
            // name-derived default. For example, "sub/run1.csv" yields the name "run1".
            if (string.IsNullOrWhiteSpace(Name)) Name = Path.GetFileNameWithoutExtension(Path.GetFileName(PayloadFile));
        }

        public string GetRelativePath(string fullPath)
        {
            // Both path helpers return null for a blank input or a timeline without a directory.
            if (string.IsNullOrWhiteSpace(fullPath) || string.IsNullOrWhiteSpace(Timeline.DirectoryPath)) return null;
            return PathEx.GetRelativePath(Timeline.DirectoryPath, fullPath);
        }

        public string ResolveFullPath(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath) || string.IsNullOrWhiteSpace(Timeline.DirectoryPath)) return null;
            return PathEx.Normalize(Path.Combine(Timeline.DirectoryPath, relativePath));
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller opening the dialog must supply the "Template", "Timeline" and "Prefix"
            // keys.
            Template = parameters.GetValue<TrackTemplate>("Template");
            Timeline = parameters.GetValue<ITimelineViewModel>("Timeline");
            _namePrefix = parameters.GetValue<string>("Prefix");
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public string InfoMessage
        {
            get => _infoMessage;
            set => SetProperty(ref _infoMessage, value);
        }

        /// <summary>
        /// Passed to AddNewTrack for every format; the fixed-frequency dialog overrides it with a
        /// property that raises change notifications.
        /// </summary>
        public virtual double Frequency { get; set; }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }
    }
}
