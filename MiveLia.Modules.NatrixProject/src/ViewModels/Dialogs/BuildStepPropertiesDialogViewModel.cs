/*
 * Edits the properties of one build step in a dialog. OnDialogOpened takes the step, the project
 * and the display name and description from the dialog parameters, then builds the property view
 * models from the step through BuildStepPropertyViewModel.Create. Accept does nothing while any
 * property reports errors. Otherwise it writes every property back, marks the project modified
 * when at least one write changed the model, and closes with OK. Cancel closes without writing
 * anything back.
 */
using Brirotra.Natrix.Project;
using MiveLia.Modules.NatrixProject.Helpers;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System.Linq;

namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    public class BuildStepPropertiesDialogViewModel : BindableBase, IDialogAware
    {
        private ISystemDialogService _dialogService;
        private string _name;
        private string _description;
        private BuildStepPropertyViewModel[] _properties;

        private IBuildStep _step;
        private IProject _project;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public BuildStepPropertyViewModel[] Properties
        {
            get => _properties;
            set => SetProperty(ref _properties, value);
        }

        public DelegateCommand CancelDialogCommand { get; set; }

        public DelegateCommand AcceptDialogCommand { get; set; }

        public BuildStepPropertiesDialogViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
        }

        private void OnAcceptDialog()
        {
            // A single property with errors blocks the whole accept, so no property is written
            // back and the dialog stays open.
            if (Properties.Any(x => x.HasErrors))
            {
                return;
            }

            var modified = false;

            foreach (BuildStepPropertyViewModel property in Properties)
            {
                // Uses |= rather than a short-circuit test, so UpdateModel runs for every property
                // even after an earlier one has reported a change. For example, results false,
                // true, false leave modified true, and all three properties are written.
                modified |= property.UpdateModel();
            }

            if (modified)
            {
                _project.SetModified();
            }

            RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }
        
        private void OnCancelDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            RequestClose.Invoke(dialogResult);
        }

        public string Title => "Edit Build Step";

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Properties is rebuilt from this step every time the dialog opens.
            _step = parameters.GetValue<IBuildStep>("Model");
            _project = parameters.GetValue<IProject>("Project");
            Name = parameters.GetValue<string>("DisplayName");
            Description = parameters.GetValue<string>("Description");
            this.Properties = BuildStepPropertyViewModel.Create(_step);
        }
    }
}
