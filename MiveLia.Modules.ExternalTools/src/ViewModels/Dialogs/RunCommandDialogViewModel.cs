/*
 * Collects a command line, working directory, shell choice and environment variables from the user
 * and returns them as dialog results. OnDialogOpened seeds all four values from the opener's
 * parameters, copying the variables into a private list. EditEnvironmentVariables opens the
 * environment variables dialog on that list and swaps in whatever list comes back. Accepting hands
 * back the current values under the same keys they came in with.
 */
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Shell.Api.Services;
using System.Collections.Generic;
using System.Linq;

namespace MiveLia.Modules.ExternalTools.ViewModels.Dialogs
{
    class RunCommandDialogViewModel : BindableBase, IDialogAware
    {
        string _title;
        string _workingDirectory;
        string _command;
        readonly IExternalToolsService _externalToolsService;
        readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Private copy of the variables, replaced as a whole after each accepted edit rather than
        /// changed in place here.
        /// </summary>
        List<EnvironmentVariable> _variables;
        ExecuteCommandShell _shell;

        public DelegateCommand CancelDialogCommand { get; }
        public DelegateCommand AcceptDialogCommand { get; }
        public DelegateCommand EditEnvironmentVariablesCommand { get; }

        public string Command
        {
            get => _command;
            set => SetProperty(ref _command, value);
        }

        public string WorkingDirectory
        {
            get => _workingDirectory;
            set => SetProperty(ref _workingDirectory, value);
        }

        public ExecuteCommandShell Shell { get => _shell; set => SetProperty(ref _shell, value); }

        public RunCommandDialogViewModel(IExternalToolsService externalTools, ISystemDialogService dialogService)
        {
            Title = "Execute Command";
            _externalToolsService = externalTools;
            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            EditEnvironmentVariablesCommand = new DelegateCommand(EditEnvironmentVariables);
        }

        void EditEnvironmentVariables()
        {
            // The current list goes in under "Variables", so the edit dialog starts from these
            // values rather than the service's.
            _dialogService.ShowDialog("MiveLia/Modules/ExternalTools/Dialogs/EnvironmentVariablesDialog",
                new Prism.Dialogs.DialogParameters() { { "Variables", _variables } }, x =>
            {
                var results = x.Parameters.GetValue<List<EnvironmentVariable>>("Variables");

                // A cancelled edit returns no "Variables" entry, and the null check then keeps the
                // previous list.
                if (results != null)
                {
                    // ToList stores a fresh list instead of keeping the one the edit dialog built.
                    _variables = results.ToList();
                }
            });
        }

        void OnAcceptDialog()
        {
            var result = new DialogResult(ButtonResult.OK);
            result.Parameters.Add("WorkingDirectory", WorkingDirectory);
            result.Parameters.Add("Command", Command);
            result.Parameters.Add("Variables", _variables);
            // Reads the field directly; it holds the same value as the Shell property.
            result.Parameters.Add("Shell", _shell);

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
            WorkingDirectory = parameters.GetValue<string>("WorkingDirectory");
            Command = parameters.GetValue<string>("Command");
            // Each variable is cloned into a new list, so the dialog does not hold the opener's
            // sequence; the opener is expected to supply "Variables".
            _variables = parameters.GetValue<IEnumerable<EnvironmentVariable>>("Variables").Select(x => x.Clone()).ToList();
            Shell = parameters.GetValue<ExecuteCommandShell>("Shell");
        }
    }
}
