using System.Windows.Input;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Shared part of the small database dialogs: a title, OK and Cancel; OK closes with the
    /// parameters that <see cref="GetResult"/> returns, or stays open when it returns null.
    /// </summary>
    public abstract class SimpleDialogViewModelBase : BindableBase, IDialogAware
    {
        private string _title;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ICommand AcceptDialogCommand { get; }
        public ICommand CancelDialogCommand { get; }

        public DialogCloseListener RequestClose { get; }

        protected SimpleDialogViewModelBase(string title)
        {
            Title = title;
            AcceptDialogCommand = new DelegateCommand(() =>
            {
                var result = GetResult();
                if (result != null)
                {
                    RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = result });
                }
            });
            CancelDialogCommand = new DelegateCommand(() => RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)));
        }

        protected abstract DialogParameters GetResult();

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public abstract void OnDialogOpened(IDialogParameters parameters);
    }
}
