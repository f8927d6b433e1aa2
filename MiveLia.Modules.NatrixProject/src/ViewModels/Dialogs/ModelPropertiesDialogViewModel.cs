/*
 * Backs the model properties dialog. OnDialogOpened takes the model to show from the "Model"
 * parameter, the injected preferences service is exposed as Preferences, and the close command
 * ends the dialog with an OK result carrying no parameters. Closing is never vetoed, and
 * OnDialogClosed does nothing.
 */
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace MiveLia.Modules.NatrixProject.ViewModels.Dialogs
{
    public class ModelPropertiesDialogViewModel : BindableBase, IDialogAware
    {
        private string _title;

        public DelegateCommand CloseDialogCommand { get; set; }

        private NetworkModelViewModel _model;
        public NetworkModelViewModel Model
        {
            get { return _model; }
            // The private setter means that, within this class, only OnDialogOpened replaces the
            // model.
            private set { SetProperty(ref _model, value); }
        }

        public IPreferencesService Preferences { get; }

        public ModelPropertiesDialogViewModel(IPreferencesService preferencesService)
        {
            Title = "Model Properties";

            Preferences = preferencesService;

            CloseDialogCommand = new DelegateCommand(OnCloseDialog);
        }

        private void OnCloseDialog()
        {
            RaiseRequestClose(new DialogResult(ButtonResult.OK));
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
            // The caller must supply a NetworkModelViewModel under "Model".
            Model = parameters.GetValue<NetworkModelViewModel>("Model");
        }
    }
}
