/*
 * Backs a dialog that lets the user pick an ImportMode for an imported model, starting from
 * Training. Accept closes with OK and puts the chosen mode into the result parameters under the
 * key "ImportMode", which the caller reads. Cancel closes with no parameters. The opening
 * parameters are ignored, and GetErrors returns an empty sequence for any property name.
 */
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections;
using System.ComponentModel;

namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    public class ImportModelDialogViewModel : BindableBase, IDialogAware, INotifyDataErrorInfo
    {
        private string _title;
        private ImportMode _importMode;
        private ISystemDialogService _dialogService;

        public IPreferencesService Preferences { get; }

        public DelegateCommand CancelDialogCommand { get; set; }

        public DelegateCommand AcceptDialogCommand { get; set; }

        public ImportMode ImportMode
        {
            get => _importMode;
            set => SetProperty(ref _importMode, value);
        }

        public ImportModelDialogViewModel(ISystemDialogService dialogService, IPreferencesService preferencesService)
        {
            Title = "Imported Model Wizard";
            _dialogService = dialogService;
            Preferences = preferencesService;

            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            _importMode = ImportMode.Training;
        }

        private void OnAcceptDialog()
        {
            DialogResult result = new DialogResult(ButtonResult.OK);
            // The caller gets the choice only through this key. A Cancel result carries no
            // ImportMode at all.
            result.Parameters.Add("ImportMode", ImportMode); 

            RaiseRequestClose(result);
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
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        /// <summary>
        /// Returns an empty sequence for every property name, including null or empty ones.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return Array.Empty<object>();
        }

        public bool HasErrors { get; }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
    }
}
