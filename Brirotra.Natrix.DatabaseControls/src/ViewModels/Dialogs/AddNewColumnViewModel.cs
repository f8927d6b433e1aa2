/*
 * Runs a Prism dialog that asks for a custom column name and returns it only after checking it.
 * The host passes a set of names already taken when the dialog opens. The accept command trims the
 * entered name, rejects a blank or taken name with an error dialog, and otherwise closes with OK
 * and the trimmed name. Cancel closes with no parameters.
 */
using Prism.Mvvm;
using Prism.Commands;
using Prism.Dialogs;
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using MiveLia.Shell.Api.Services;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    public class AddNewColumnViewModel : BindableBase, IDialogAware
    {
        string _name;
        private string _title;
        /// <summary>
        /// Filled only by OnDialogOpened from "InvalidCustomColumnNames", so the dialog must be
        /// opened with that parameter before accept runs.
        /// </summary>
        private HashSet<string> _invalidNames;
        private readonly ISystemDialogService _systemDialogService;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public ICommand CancelDialogCommand { get;  set; }
        public ICommand AcceptDialogCommand { get;  set; }

        public AddNewColumnViewModel(ISystemDialogService systemDialogService)
        {
            _systemDialogService = systemDialogService;
            Title = "Add New Custom Column";
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        }

        /// <summary>
        /// Blank is checked first, then duplicates. After either error the dialog stays open so the
        /// user can edit the name.
        /// </summary>
        private void OnAcceptDialog()
        {
            string trimmedName = Name?.Trim() ?? null;
           
            if (string.IsNullOrWhiteSpace(trimmedName))
            {
                _systemDialogService.ShowErrorDialog("Please supply a valid name and try again.");
                return;
            }

            // The comparison ignores case under the invariant culture, so "Speed" is rejected when
            // "speed" is already taken. The set's own comparer plays no part, because Any checks
            // each entry through this lambda.
            if (_invalidNames.Any(x =>
               String.Compare(trimmedName, x, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
                _systemDialogService.ShowErrorDialog("This name is already used.");
                return;
            }

            // The caller reads the accepted name from the "NewColumnName" parameter, with
            // surrounding whitespace already removed.
            RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters { { "NewColumnName", trimmedName } } });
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

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            _invalidNames = parameters.GetValue<HashSet<string>>("InvalidCustomColumnNames");
        }
    }
}
