/*
 * Backs a dialog that picks which parts of a job's project data to download. On open it records
 * the job name and adds three fixed entries (project file, database and log file) with ids 0, 1
 * and 2, all selected. Select all and select none set every entry's flag. Accept returns the
 * selected entry objects themselves under "DownloadItemList", so the caller can tell the parts
 * apart by Id, while Cancel returns no parameters. Errors are shown through the dialog service.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

using MiveLia.Shell.Api.Services;
using System.Windows.Input;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    /// <summary>
    /// An entry pairs display text with a numeric Id that identifies the part apart from the label
    /// shown.
    /// </summary>
    internal class DownloadProjectItemViewModel : BindableBase
    {
        private bool _isSelected;

        public string Name { get; }
        public int Id { get; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, nameof(IsSelected)); }
        }

        public DownloadProjectItemViewModel(int id, string name, bool isSelected)
        {
            Id = id;
            Name = name;
            IsSelected = isSelected;
        }
    }

    internal class DownloadProjectViewModel : BindableBase, IDialogAware
    {
        private ISystemDialogService _dialogService;
        private string _title;
        private string _jobName;
        private ObservableCollection<DownloadProjectItemViewModel> _downloadItemList;

        public ObservableCollection<DownloadProjectItemViewModel> DownloadItemList
        {
            get { return _downloadItemList; }
            set
            {
                SetProperty(ref _downloadItemList, value, nameof(DownloadItemList));
            }
        }
        public DelegateCommand CancelDialogCommand { get; set; }
        public DelegateCommand AcceptDialogCommand { get; set; }
        public string JobName
        {
            get { return _jobName; }
            set
            {
                SetProperty(ref _jobName, value, nameof(JobName));
            }
        }
        public ICommand SelectAllCommand { get; }
        public ICommand SelectNoneCommand { get; }

        public DownloadProjectViewModel(ISystemDialogService dialogService)
        {
            Title = "Download Project Data";
            _dialogService = dialogService;
            DownloadItemList = new ObservableCollection<DownloadProjectItemViewModel>();
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            SelectAllCommand = new DelegateCommand(SelectAll);
            SelectNoneCommand = new DelegateCommand(SelectNone);
        }

        /// <summary>
        /// Sets flags on the existing entries in place; the collection itself is never replaced.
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
            foreach(var item in DownloadItemList)
            {
                item.IsSelected = true;
            }
        }

        private void OnAcceptDialog()
        {
            try
            {
                DialogParameters parameters = new DialogParameters();
                // Passes the item view models, not their names: clearing only the database leaves
                // the items with Ids 0 and 2, in that order, and clearing all gives an empty list.
                parameters.Add("DownloadItemList", DownloadItemList.Where(x => x.IsSelected).ToList());

                RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = parameters });
            }
            catch (Exception ex)
            {
                // If building the result throws, the message is shown and the dialog stays open.
                _dialogService.ShowErrorDialog(ex.Message);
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

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public async void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                // JobName is kept only for display; the entries added below do not depend on it.
                JobName = parameters.GetValue<string>("JobName");
                // Ids 0, 1 and 2 follow the list order and are the values a caller of Accept can
                // match on, since the names are display text. The list is not cleared first, so
                // opening the same instance again adds a second set.
                DownloadItemList.Add(new DownloadProjectItemViewModel(0,"Project File (*.improj)", true));
                DownloadItemList.Add(new DownloadProjectItemViewModel(1, "Database (*.zip)", true));
                DownloadItemList.Add(new DownloadProjectItemViewModel(2, "Log File (*.zip)", true));
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }
    }
}
