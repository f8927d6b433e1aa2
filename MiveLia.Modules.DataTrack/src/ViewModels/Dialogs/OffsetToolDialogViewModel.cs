/*
 * Shifts a time-coded track live while the user edits Offset, and closes with OK. Each edit passes
 * only the change since the previous value to the track's AddOffset. The dialog's Offset therefore
 * starts at zero and counts relative shifts, and shifts already applied remain when the dialog
 * closes.
 */
using MiveLia.Modules.DataTrack.ViewModels.Tracks;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;

namespace MiveLia.Modules.DataTrack.ViewModels.Dialogs
{
    internal class OffsetToolDialogViewModel : BindableBase, IDialogAware
    {
        private TimeCodedTrackViewModel _track;
        private TimeSpan _offset;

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

        public DelegateCommand CloseCommand { get; set; }

        public TimeSpan Offset
        {
            get => _offset;
            set
            {
                // delta is the old value minus the new one, so -delta is the change: moving from 2
                // s to 3.5 s adds 1.5 s to the track. OnDialogOpened must have set _track before
                // the first edit.
                var delta = _offset - value;
                if (SetProperty(ref _offset, value))
                {
                    _track.AddOffset(-delta);
                }
            }
        }
        
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Expects the track under the "Track" key.
            _track = parameters.GetValue<TimeCodedTrackViewModel>("Track");
        }
        public string Title { get; }
        public DialogCloseListener RequestClose { get; }
    }
}
