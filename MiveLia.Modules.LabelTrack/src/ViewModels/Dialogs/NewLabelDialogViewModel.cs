/*
 * Collects the text, start, duration, confidence and comment for a new label and adds that label
 * to a label track. Prism supplies the target track, and optionally a start and a duration, in
 * OnDialogOpened; the constructor's defaults fill anything not passed. OnAccept checks the
 * duration, builds the label against the track's timeline and undo-redo context, adds it to the
 * track, and closes with OK.
 */
using System.Collections.Generic;
using System.Linq;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class NewLabelDialogViewModel : BindableBase, IDialogAware
{
    private string _title;
    private IEnumerable<ILabelTrack> _trackList;
    private string _text;
    /// <summary>
    /// Target of the new label; OnDialogOpened sets it, and OnAccept relies on it being set.
    /// </summary>
    private IEditableLabelTrack _track;
    private ISystemDialogService _dialogService;
    private double _Start;
    private double _Duration;
    private double _Confidence;
    private string _Comment;

    public IEditableLabelTrack Track
    {
        get => _track;
        set => SetProperty(ref _track, value, nameof(Track));
    }

    public IEnumerable<ILabelTrack> TrackList
    {
        get => _trackList;
        set => SetProperty(ref _trackList, value, nameof(TrackList));
    }

    public string Text
    {
        get => _text;
        set => SetProperty(ref _text, value, nameof(Text));
    }

    public double Start
    {
        get => _Start;
        set => SetProperty(ref _Start, value, nameof(Start));
    }

    public double Duration
    {
        get => _Duration;
        set => SetProperty(ref _Duration, value, nameof(Duration));
    }

    public double Confidence
    {
        get => _Confidence;
        set => SetProperty(ref _Confidence, value, nameof(Confidence));
    }

    public string Comment
    {
        get => _Comment;
        set => SetProperty(ref _Comment, value, nameof(Comment));
    }

    public DelegateCommand CancelCommand { get; set; }
    public DelegateCommand AcceptCommand { get; set; }

    public NewLabelDialogViewModel(ISystemDialogService dialogService)
    {
        _dialogService = dialogService;
        Title = "Add New Label";
        CancelCommand = new DelegateCommand(OnCancel);
        // No CanExecute is given, so Accept is always enabled and all validation happens in
        // OnAccept.
        AcceptCommand = new DelegateCommand(OnAccept);

        // Defaults give a one-unit label with full confidence titled "Untitled"; Start stays 0
        // unless the caller passes a value.
        Duration = 1.0;
        Confidence = 1.0;
        Text = "Untitled";
    }

    private void OnAccept()
    {
        // Only a negative duration is rejected, so zero passes, and no other field is checked.
        if (Duration < 0.0)
        {
            _dialogService.ShowErrorDialog(
                "Duration cannot have a negative value. Please change it and try again.");
            return;
        }

        // The label is created with the target track's own timeline and undo-redo context.
        var label = new EditableLabel(Text, Start, Duration, Confidence, Comment, Track,
            Track.Timeline, Track.Timeline.UndoRedoContext);
        Track.Add(label);

        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    private void OnCancel()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
    }

    public virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    #region Implementation of IDialogAware

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value, nameof(Title));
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
        // Track is read first because TrackList is built from its timeline.
        Track = parameters.GetValue<IEditableLabelTrack>("Track");
        // ToList takes a snapshot of the timeline's label tracks at the moment the dialog opens.
        TrackList = Track.Timeline.Tracks.OfType<ILabelTrack>().ToList();

        // Start and Duration are optional. When either is absent the constructor default remains,
        // so a call passing only Start 12.5 yields a start of 12.5 and a duration of 1.0.
        if (parameters.TryGetValue("Start", out double paramStart))
            Start = paramStart;
        if (parameters.TryGetValue("Duration", out double paramDuration))
            Duration = paramDuration;
    }

    #endregion
}
