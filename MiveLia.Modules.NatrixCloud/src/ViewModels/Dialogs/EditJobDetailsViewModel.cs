/*
 * Backs a dialog that edits the name and description of a job document passed in as "Document". On
 * open, the current values are copied into editable properties, and the form works on those
 * copies, so Cancel leaves the document unchanged. Accept writes both values straight back onto
 * the document and closes with OK and an empty parameter set.
 */
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    internal class EditJobDetailsViewModel : BindableBase, IDialogAware
    {
        private ISystemDialogService _dialogService;
        /// <summary>
        /// Set in OnDialogOpened; Accept writes through it, so it must be supplied before Accept
        /// runs.
        /// </summary>
        private JobDocumentViewModel _document;
        private string _title;
        private string _jobName;
        private string _jobDescription;

        public ICommand CancelDialogCommand { get; }
        public ICommand AcceptDialogCommand { get; }
        public string JobName
        {
            get { return _jobName; }
            set
            {
                SetProperty(ref _jobName, value, nameof(JobName));
            }
        }
        public string JobDescription
        {
            get { return _jobDescription; }
            set
            {
                SetProperty(ref _jobDescription, value, nameof(JobDescription));
            }
        }

        public EditJobDetailsViewModel(ISystemDialogService dialogService)
        {
            Title = "Edit Job Details";
            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        }

        private async void OnAcceptDialog()
        {
            try
            {
                // The document is changed in place, so the caller needs nothing from the result
                // parameters. If either assignment throws, the error is shown and the dialog stays
                // open, and the description may already have been written.
                _document.JobDescription = JobDescription;
                _document.Name = JobName;

                RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters() });
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        private void OnCancelDialog()
        {
            // Nothing is written back on cancel, because the edits live only in JobName and
            // JobDescription.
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
                // If reading the document or its values throws, the message is shown and the form
                // keeps its previous values.
                _document = parameters.GetValue<JobDocumentViewModel>("Document");
                JobName =  _document.Name;
                JobDescription = _document.JobDescription;
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }
    }
}
