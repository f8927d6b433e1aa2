/*
 * Backs a Prism "Open With" dialog. OnDialogOpened stores the file path and arguments passed in,
 * and the view binds Selected to an editor configuration. Accepting hands all three to the
 * solution explorer service's OpenFileWith. The dialog closes with OK only when that call returns
 * non-null, and Cancel closes it with Cancel.
 */
using MiveLia.Modules.SolutionExplorer.Api;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System.Windows.Input;

namespace MiveLia.Modules.SolutionExplorer.ViewModels.Dialogs
{
    internal class OpenWithDialogViewModel : BindableBase, IDialogAware
    {
        private ISolutionExplorerService _service;
        private IEditorConfiguration _selected;
        private string _filePath;
        private object[] _arguments;

        public ICommand CancelDialogCommand { get; }
        public ICommand AcceptDialogCommand { get; }
        public ICommand SelectAndAcceptDialogCommand { get; }
        public IEditorConfiguration Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public OpenWithDialogViewModel(ISolutionExplorerService service)
        {
            _service = service;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            // ObservesProperty re-queries CanAccept whenever Selected changes, so the accept
            // command becomes executable once an editor is chosen.
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, CanAccept).ObservesProperty(() => Selected);
            SelectAndAcceptDialogCommand = new DelegateCommand(ExecuteSelectAndAcceptDialogCommand);
        }

        /// <summary>
        /// This command has no can-execute predicate, so it checks CanAccept itself before
        /// accepting.
        /// </summary>
        private void ExecuteSelectAndAcceptDialogCommand()
        {
            var selected = Selected;
            if (CanAccept())
                OnAcceptDialog();
        }

        private bool CanAccept()
        {
            return Selected != null;
        }

        private void OnAcceptDialog()
        {
            // A null result keeps the dialog open.
            if (_service.OpenFileWith(_filePath, Selected, _arguments) != null)
            {
                RaiseRequestClose(new DialogResult(ButtonResult.OK));
            }
        }

        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        public string Title => "Open With";

        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// Closing is never vetoed.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            // NOTHING TO DO!
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // These must be set before accepting, since OnAcceptDialog passes both fields to
            // OpenFileWith.
            _filePath = parameters.GetValue<string>("FilePath");
            _arguments = parameters.GetValue<object[]>("Arguments");
        }
    }
}
