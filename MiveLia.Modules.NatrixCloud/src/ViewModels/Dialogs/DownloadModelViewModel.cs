/*
 * Backs a dialog that lets the user choose which named model files to download. The opener passes
 * a list of names under "DownloadItemList", and each name becomes a checkbox item that starts
 * selected. Select all and select none set every item's flag. Accept returns the names still
 * selected under the same key, while Cancel returns no parameters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

using MiveLia.Shell.Api.Services;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    /// <summary>
    /// One row of the list: a fixed name and a selection flag that raises change notification, so
    /// bound checkboxes update when SelectAll or SelectNone sets it.
    /// </summary>
    internal class DownloadItemViewModel: BindableBase
    {
        private bool _isSelected;
        public string Name { get; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
        }

        public DownloadItemViewModel(string name, bool isSelected)
        {
            Name = name;
            IsSelected = isSelected;
        }
    }

    internal class DownloadModelViewModel : BindableBase, IDialogAware
    {
        private ObservableCollection<DownloadItemViewModel> _downloadItemList;

        private string _title;
        public ObservableCollection<DownloadItemViewModel> DownloadItemList
        {
            get { return _downloadItemList; }
            set
            {
                SetProperty(ref _downloadItemList, value, nameof(DownloadItemList));
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand SelectNoneCommand { get; }

        public DownloadModelViewModel()
        {
            Title = "Download Model Files";
            DownloadItemList = new ObservableCollection<DownloadItemViewModel>();
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            SelectAllCommand = new DelegateCommand(SelectAll);
            SelectNoneCommand = new DelegateCommand(SelectNone);
        }

        /// <summary>
        /// Changes the existing items in place rather than replacing the collection, so bindings to
        /// DownloadItemList stay attached.
        /// </summary>
        private void SelectNone()
        {
            foreach(var item in DownloadItemList)
            {
                item.IsSelected = false;
            }
        }

        private void SelectAll()
        {
            foreach (var item in DownloadItemList)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Returns a new List&lt;string&gt; of the selected names in list order: items a, b and c
        /// with only b cleared give [a, c]. With nothing selected the list is empty but still
        /// present.
        /// </summary>
        private void OnAcceptDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.OK)
                {
                    Parameters = new DialogParameters()
                    {
                        { "DownloadItemList",DownloadItemList.Where(x=>x.IsSelected).Select(x=>x.Name).ToList() }
                    }
                });
        }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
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

        public DelegateCommand CancelDialogCommand { get; set; }
        public DelegateCommand AcceptDialogCommand { get; set; }

        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// The dialog can close at any time.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// Appends without clearing, so items keep the order given and a second call on the same
        /// instance adds more rows; all start selected, so accepting without changes returns every
        /// name.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            foreach (var item in parameters.GetValue<List<string>>("DownloadItemList"))
            {
                DownloadItemList.Add(new DownloadItemViewModel(item, true));
            }
        }
    }
}
