/*
 * Backs a properties dialog for one label. Prism passes the label, and when it is an editable
 * label the dialog also receives the label tracks of that label's timeline. Closing returns OK,
 * and this class applies no changes of its own.
 */
using System.Collections.Generic;
using System.Linq;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class LabelPropertiesDialogViewModel : BindableBase, IDialogAware
{
    private ILabel _label;
    private string _title;
    private IEnumerable<ITrackViewModel> _trackList;

    public ILabel Label
    {
        get => _label;
        set => SetProperty(ref _label, value, nameof(Label));
    }

    public DelegateCommand CloseCommand { get; set; }

    public IEnumerable<ITrackViewModel> TrackList
    {
        get => _trackList;
        set => SetProperty(ref _trackList, value, nameof(TrackList));
    }

    public LabelPropertiesDialogViewModel()
    {
        Title = "Label Properties";
        CloseCommand = new(OnClose);
    }

    private void OnClose()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.OK));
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
        Label = parameters.GetValue<ILabel>("Label");

        // Other kinds of label leave TrackList null, since only an editable label gives access to
        // its track and timeline.
        if (Label is EditableLabel track)
        {
            // A snapshot taken once when the dialog opens; tracks added later are not listed.
            TrackList = track.Track.Timeline.Tracks.OfType<ILabelTrack>().ToArray();
        }
    }

    #endregion
}
