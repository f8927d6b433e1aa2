/*
 * Backs a dialog that promotes a chosen cloud user to system administrator. The opener supplies a
 * client under "Client" and the candidate users under "Users". Picking one enables accept, which
 * asks the client to update that login with the administrator flag. On success it closes with OK
 * and the returned user under "User". A failed update shows an error dialog and leaves this dialog
 * open, so the user can retry or cancel.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    internal class SelectAdminUserViewModel : BindableBase, IDialogAware
    {
        #region Fields

        ISystemDialogService _dialogService;
        private string _title;
        private CloudUser[] _users;
        /// <summary>
        /// Null until the user picks an entry, and while null the accept command stays disabled.
        /// </summary>
        private CloudUser _selected;
        IClientApi _client;

        #endregion

        #region Properties

        public DelegateCommand CancelDialogCommand { get; set; }

        public DelegateCommand AcceptDialogCommand { get; set; }

        /// <summary>
        /// The users that you can chose from.
        /// </summary>
        public CloudUser[] Users
        {
            get => _users;
            set => SetProperty(ref _users, value);
        }

        /// <summary>
        /// The selected user
        /// </summary>
        public CloudUser Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value, () =>
            {
                AcceptDialogCommand.RaiseCanExecuteChanged();
            });
        }

        #endregion

        #region Construction

        public SelectAdminUserViewModel(ISystemDialogService dialogService )
        {
            Title = "Select Admin";

            _dialogService = dialogService;
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, () => Selected != null);
        }

        private async void OnAcceptDialog()
        {
            try
            {
                // The server update completes before the dialog closes, and the value passed back
                // is the server's returned user, not the selected one.
                var result = await _client.UpdateUser(Selected.Login, isSystemAdministrator: true);
                var parameters = new DialogParameters();
                parameters.Add("User", result);

                RaiseRequestClose(new DialogResult(ButtonResult.OK) { Parameters = parameters });
            }
            catch (Exception ex)
            {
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

        public async void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                _client = parameters.GetValue<IClientApi>("Client");
                // The whole array is replaced, so the setter raises a single change notification
                // for the list.
                Users = parameters.GetValue<CloudUser[]>("Users");
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
        }

        #endregion
    }
}
