/*
 * Backs the dialog that creates a video track from an .mp4 file. The dialog host passes the
 * template, the timeline and a name prefix through OnDialogOpened, which must run before Name or
 * PayloadFile change, because the path helpers dereference Timeline. PayloadFile is stored
 * relative to the timeline's directory, and ResolveFullPath and GetRelativePath convert between
 * the relative and full forms. Typing a name fills in a default payload file name, browsing for a
 * file fills in an empty name, and accepting validates both before the timeline adds the track and
 * scans its payload.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Brirotra.Io;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Track.Context;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;

namespace MiveLia.Modules.VideoTrack.ViewModels.Dialogs;

internal class NewVideoTrackViewModel : BindableBase, IDialogAware
{
    private string? _title;
    private readonly ISystemDialogService _dialogService;

    public TrackTemplate Template { get; private set; }
    public ITimelineViewModel? Timeline { get; private set; }

    public DelegateCommand CancelDialogCommand { get; set; }
    public DelegateCommand AcceptDialogCommand { get; set; }
    public DelegateCommand BrowsePayloadCommand { get; set; }

    public string PayloadFileFilter { get => "Video file (*.mp4)|*.mp4"; }
    // ReSharper disable once MemberCanBeProtected.Global
    public string PayloadFileExtension { get => ".mp4"; }

    public virtual double Frequency { get; set; }

    public NewVideoTrackViewModel(ISystemDialogService dialogService)
    {
        _dialogService = dialogService;
        CancelDialogCommand = new DelegateCommand(OnCancelDialog);
        // CanAccept is re-evaluated whenever Name, PayloadFile or ErrorMessage changes, so the
        // accept button stays disabled until there is a name, a file and no error.
        AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, CanAccept)
            .ObservesProperty(() => Name)
            .ObservesProperty(() => PayloadFile)
            .ObservesProperty(() => ErrorMessage);
        BrowsePayloadCommand = new DelegateCommand(OnBrowsePayload);
    }

    protected bool CanAccept()
    {
        return
            !string.IsNullOrWhiteSpace(Name) &&
            !string.IsNullOrWhiteSpace(PayloadFile) &&
            string.IsNullOrWhiteSpace(ErrorMessage);
    }

    /// <summary>
    /// Checks run in order: the name is present, the name is unique ignoring case ("Video" clashes
    /// with "video"), the file exists once resolved against the timeline directory, and the
    /// extension is .mp4. The first failure shows an error and keeps the dialog open.
    /// </summary>
    private void OnAcceptDialog()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            _dialogService.ShowErrorDialog("Track name required. Please supply a name and try again.");
            return;
        }

        if (Timeline!.Tracks.Any(x => string.Compare(x.Name, Name, StringComparison.OrdinalIgnoreCase) == 0))
        {
            _dialogService.ShowErrorDialog("Track names must be unique. Please supply a unique name and try again.");
            return;
        }
        
        if (string.IsNullOrWhiteSpace(PayloadFile) || !File.Exists(ResolveFullPath(PayloadFile)))
        {
            _dialogService.ShowErrorDialog("Payload file required. Please supply a file and try again");
            return;
        }

        // ToLower lets "clip.MP4" pass the comparison with ".mp4".
        if(Path.GetExtension(PayloadFile)?.ToLower() != PayloadFileExtension)
        {
            _dialogService.ShowErrorDialog($"Unsupported file format. Only mp4 files are supported for video tracks.");
            return;
        }

        // model is declared outside the try so the catch can delete a track that was added but
        // whose payload scan threw; if AddNewTrack itself threw, model is still null and nothing
        // is deleted.
        ITrackViewModel? model = default;
        try
        {
            // PayloadFile is passed in its relative form; Frequency is whatever the view bound to
            // it, and zero if nothing was set.
            model = Timeline.AddNewTrack(
                Name,
                PayloadFile,
                "videomp4",
                TimeCodedType.OnlyOffset, new Brirotra.Shape(1),
                Frequency);
            model.ScanPayload();
        }
        catch (Exception e)
        {
            model?.DeleteTrackCommand.Execute(null);
            MiveLia.Shell.Api.Services.Services.SystemDialogService.ShowErrorDialog(e.Message);
            return;
        }

        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    public virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    private void OnCancelDialog()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    #region Properties
    private string? _name;
    public string? Name
    {
        get => _name;
        set
        {
            var oldName = _name;
            if (SetProperty(ref _name, value))
            {
                if (string.IsNullOrWhiteSpace(PayloadFile)
                    || PayloadFile == _namePrefix + oldName + PayloadFileExtension)
                {
                    PayloadFile = _namePrefix + value + PayloadFileExtension;
                }
            }
        }
    }

    private string? _payloadFile;
    public string? PayloadFile
    {
        get { return _payloadFile; }
        set 
        {
            // PreviewPayload runs only when the value actually changes, refreshing InfoMessage for
            // the new path.
            if (SetProperty(ref _payloadFile, value))
            {
                PreviewPayload();
            } 
        }
    }
    private string? _namePrefix;

    /// <summary>
    /// A null resolved path (blank file or a timeline without a directory) clears the message
    /// instead of reporting a missing file.
    /// </summary>
    protected virtual void PreviewPayload()
    {
        var payloadFilePath = ResolveFullPath(PayloadFile);
        if (payloadFilePath is not null && !File.Exists(payloadFilePath))
        {
            InfoMessage = "Payload file not found.";
            return;
        }

        InfoMessage = null;
    }
    
    private string? _errorMessage;
    public string? ErrorMessage
    {
        get { return _errorMessage; }
        set { SetProperty(ref _errorMessage, value); }
    }

    private string? _infoMessage;
    public string? InfoMessage
    {
        get { return _infoMessage; }
        set { SetProperty(ref _infoMessage, value); }
    }
    #endregion

    private void OnBrowsePayload()
    {
        // The browser opens in the timeline's directory; ResolveFullPath(".") yields null when the
        // timeline has no directory path.
        var initialDirectory = ResolveFullPath(".");

        var path =
            _dialogService.ShowOpenFileBrowserDialog(PayloadFileFilter + "|All files (*.*)|*.*", initialDirectory);
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // GetRelativePath returns null when the timeline has no directory, which clears
        // PayloadFile. Otherwise a name is taken from the file if none was typed, so
        // "videos/cam1.mp4" gives "cam1".
        PayloadFile = GetRelativePath(path);
        if (string.IsNullOrWhiteSpace(Name))
        {
            Name = (System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(PayloadFile)));
        }
    }

    /// <summary>
    /// Both path helpers return null on blank input or a blank timeline directory, and otherwise
    /// delegate to PathEx with the timeline directory as the base.
    /// </summary>
    public string? GetRelativePath(string? fullPath)
    {
        if (string.IsNullOrWhiteSpace(fullPath) || string.IsNullOrWhiteSpace(Timeline!.DirectoryPath))
        {
            return null;
        }

        return PathEx.GetRelativePath(Timeline.DirectoryPath, fullPath);
    }

    public string? ResolveFullPath(string? relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath) || string.IsNullOrWhiteSpace(Timeline!.DirectoryPath))
        {
            return null;
        }

        return PathEx.Normalize(System.IO.Path.Combine(Timeline.DirectoryPath, relativePath));
    }

    public string? Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }
    public DialogCloseListener RequestClose { get; }

    public bool CanCloseDialog()
    {
        return true;
    }

    public void OnDialogClosed()
    {
    }

    /// <summary>
    /// The caller opening the dialog must supply the "Template", "Timeline" and "Prefix"
    /// parameters.
    /// </summary>
    public void OnDialogOpened(IDialogParameters parameters)
    {
        Template = parameters.GetValue<TrackTemplate>("Template");
        Timeline = parameters.GetValue<ITimelineViewModel>("Timeline");
        _namePrefix = parameters.GetValue<string?>("Prefix");
    }
}
