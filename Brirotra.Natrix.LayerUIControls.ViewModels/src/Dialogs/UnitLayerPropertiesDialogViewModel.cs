/*
 * Opens on a library unit, its current arguments, the unit library and a read-only flag, and wraps
 * them in a UnitNodeViewModel that validates them. On OK it returns that node's arguments as
 * "Arguments". In read-only mode the OK command cannot run.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.ResourceManager;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs
{
    /// <summary>
    /// Dialog that edits the arguments of one unit layer and returns them under "Arguments".
    /// </summary>
    public class UnitLayerPropertiesDialogViewModel : BindableBase, IDialogAware
    {
        private UnitNodeViewModel? _unit;
        private bool _isReadonly;

        public UnitNodeViewModel? Unit
        {
            get => _unit;
            private set => SetProperty(ref _unit, value);
        }

        public bool IsReadonly
        {
            get => _isReadonly;
            private set => SetProperty(ref _isReadonly, value);
        }

        public string Title => Unit?.DisplayName;

        public ICommand AcceptDialogCommand { get; }
        public ICommand CancelDialogCommand { get; }

        public DialogCloseListener RequestClose { get; }

        public UnitLayerPropertiesDialogViewModel()
        {
            // ObservesProperty makes the command check CanExecute again whenever IsReadonly
            // changes, so the OK button follows the flag set in OnDialogOpened.
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, () => !IsReadonly).ObservesProperty(() => IsReadonly);
            CancelDialogCommand = new DelegateCommand(() => RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)));
        }

        /// <summary>
        /// Unit is only set in OnDialogOpened, so OK relies on the dialog having opened first.
        /// </summary>
        private void OnAcceptDialog() =>
            RequestClose.Invoke(new DialogResult(ButtonResult.OK)
            {
                Parameters = new DialogParameters { { "Arguments", (IDictionary<string, object>)Unit!.GetArguments() } }
            });

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            var unit = parameters.GetValue<LibraryUnit>("Unit");
            var arguments = parameters.GetValue<IDictionary<string, object>>("Arguments");
            var library = parameters.GetValue<IUnitLibrary>("Library");
            IsReadonly = parameters.GetValue<bool>("IsReadonly");
            Unit = new UnitNodeViewModel(unit, arguments, library) { InstantValidation = true };
            // Validate runs once here on the arguments as passed in, before the user changes
            // anything.
            Unit.Validate();
            // Title is computed from Unit, so its change is raised by hand once Unit exists.
            RaisePropertyChanged(nameof(Title));
        }
    }
}
