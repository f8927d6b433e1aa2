/*
 * View model for a dialog that shifts the start of every editable label in a track. Each change to
 * Offset moves the labels by the difference from the previous value, so their shift always equals
 * the current Offset. Each change is recorded as one undo/redo transaction.
 */
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Wpf.UndoRedo;

namespace MiveLia.Modules.LabelTrack.ViewModels.Dialogs;

internal class OffsetToolDialogViewModel : BindableBase, IDialogAware
{
    private IEditableLabelTrack _track;

    public DelegateCommand CloseCommand { get; set; }

    public string Title { get; }

    private TimeSpan _offset;
    public TimeSpan Offset
    {
        get { return _offset; }
        set
        {
            // The diff is taken before the new value is stored. For example, going from 0 to 2 s
            // gives −2 s, so each Start grows by 2. Going from 2 to 1.5 s gives 0.5 s, so each
            // Start shrinks by 0.5.
            var diff = _offset - value;
            if (SetProperty(ref _offset, value))
            {

                var ctx = _track.Timeline.UndoRedoContext;
                ctx.BeginTransaction(($"[{_track.Name}] Track offset tool", ActionType.Edit), this);

                foreach (var item in _track.Labels.OfType<EditableLabel>())
                {
                    item.Start -= diff.TotalSeconds;
                }
                ctx.EndTransaction();

            }
        }
    }

    public OffsetToolDialogViewModel()
    {
        Title = "Adjust Label Offset";

        CloseCommand = new DelegateCommand(OnClose);
    }

    private void OnClose()
    {
        RaiseRequestClose(new DialogResult(ButtonResult.OK));
    }

    public virtual void RaiseRequestClose(IDialogResult dialogResult)
    {
        RequestClose.Invoke(dialogResult);
    }

    public DialogCloseListener RequestClose { get; }

    public bool CanCloseDialog() => true;

    public void OnDialogClosed()
    {
    }

    public void OnDialogOpened(IDialogParameters parameters)
    {
        // The track must arrive under the key "Track", because the Offset setter reads _track on
        // every change.
        _track = parameters.GetValue<IEditableLabelTrack>("Track");
    }
}
