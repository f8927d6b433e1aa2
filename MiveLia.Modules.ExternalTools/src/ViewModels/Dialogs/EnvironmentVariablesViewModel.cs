/*
 * Lets the user edit a list of environment variables in a dialog and hands the edited list back to
 * whoever opened it. On opening, the variables come either from a "Variables" parameter or from
 * the external tools service, and each one becomes an editable row in Display, which the view
 * binds to. Accepting turns the rows back into new EnvironmentVariable objects under the same
 * "Variables" key, while cancelling returns no list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Modules.ExternalTools.ViewModels.Preferences;

namespace MiveLia.Modules.ExternalTools.ViewModels.Dialogs
{
    class EnvironmentVariablesViewModel : BindableBase, IDialogAware
    {
        string _title;
        readonly IExternalToolsService _externalToolsService;
        /// <summary>
        /// Source list the rows are built from: either filled from the dialog parameter or replaced
        /// by the service's own Variables collection.
        /// </summary>
        ObservableCollection<EnvironmentVariable> _environmentVariables;

        public DelegateCommand CancelDialogCommand { get; }
        public DelegateCommand AcceptDialogCommand { get; }
        public DelegateCommand NewRowCommand { get; }

        /// <summary>
        /// Editable rows bound by the view; only these, not the source list, are read when the
        /// dialog is accepted.
        /// </summary>
        public ObservableCollection<EnvironmentVariableViewModel> Display { get; }

        public EnvironmentVariablesViewModel(IExternalToolsService externalTools)
        {
            Title = "Environment Variables";
            _externalToolsService = externalTools;
            _environmentVariables = new ObservableCollection<EnvironmentVariable>();
            Display = new ObservableCollection<EnvironmentVariableViewModel>();
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            NewRowCommand = new DelegateCommand(NewRow);
        }

        void NewRow()
        {
            // New rows exist only in Display until the dialog is accepted, and they start with a
            // placeholder name, an empty value and Replace.
            Display.Add(new EnvironmentVariableViewModel("NewVariable", "", VariableAssignment.Replace));
        }

        void OnAcceptDialog()
        {
            var results = new List<EnvironmentVariable>();

            // Rows become variables in display order, so the order shown is the order returned.
            foreach (var item in Display)
            {
                results.Add(new EnvironmentVariable(item.Name, item.Value, item.Assignment));
            }

            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add("Variables", results);
            RaiseRequestClose(result);
        }

        void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult) => this.RequestClose.Invoke(dialogResult);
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
            // Input variables are optional.
            if (parameters.TryGetValue("Variables", out List<EnvironmentVariable> vars))
            {
                _environmentVariables.Clear();
                _environmentVariables.AddRange(vars);
            }
            else
            {
                // Without a parameter, the service's collection itself becomes the source, so it
                // is read directly rather than copied.
                _environmentVariables = _externalToolsService.Variables;
            }

            Display.Clear();

            foreach (var x in _environmentVariables)
            {
                Display.Add(new EnvironmentVariableViewModel(x));
            }
        }
    }
}
