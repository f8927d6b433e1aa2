/*
 * Backs the account panel, showing the signed-in login and letting the user set a new password.
 * Every change to either password field recomputes the mismatch flag. UpdatePassword checks the
 * pair again, sends the change through the client and reports success or the error message in a
 * dialog. Update must be called with the account before UserName has a value.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Panels
{
    internal class AccountPanelViewModel : BindableBase
    {
        private ISystemDialogService _dialogService;
        private IClientApi _client;
        private string _userName;
        private string _password;
        private string _passwordConfirm;
        private bool _passwordsDoNotMatch;


        public string UserName
        {
            get => _userName;
            set => SetProperty(ref _userName, value);
        }

        public string Password
        {
            get => _password;
            // SetProperty runs the callback only when the value actually changes.
            set => SetProperty(ref _password, value, UpdateConfirmPasswordDoNotMatch);
        }

        public string PasswordConfirm
        {
            get => _passwordConfirm;
            set => SetProperty(ref _passwordConfirm, value, UpdateConfirmPasswordDoNotMatch);
        }

        public bool PasswordsDoNotMatch
        {
            get => _passwordsDoNotMatch;
            set => SetProperty(ref _passwordsDoNotMatch, value);
        }

        public DelegateCommand UpdatePasswordCommand { get; set; }


        public AccountPanelViewModel(ISystemDialogService dialogService, IClientApi client)
        {
            _client = client;
            _dialogService = dialogService;
            UpdatePasswordCommand = new DelegateCommand(UpdatePassword);
        }

        private void UpdateConfirmPasswordDoNotMatch()
        {
            // A blank or whitespace-only confirmation reports no mismatch, so the warning stays
            // hidden until the user types in the confirmation field.
            if(string.IsNullOrWhiteSpace(PasswordConfirm))
            {
                PasswordsDoNotMatch = false;
                return;
            }

            // Plain string inequality, so the comparison is ordinal and case-sensitive.
            PasswordsDoNotMatch = Password != PasswordConfirm;
        }


        public void Update(CloudUser account)
        {
            UserName = account.Login;
        }



        private async void UpdatePassword()
        {
            // Checked again because the flag is cleared while the confirmation is blank. Example:
            // Password "abc" and PasswordConfirm "" show no warning but are rejected here.
            if(Password != PasswordConfirm)
            {
                _dialogService.ShowErrorDialog("Passwords do not match");
                return;
            }

            try
            {
                // The two middle arguments are passed as null. The success message uses the Login
                // returned by the server.
                var user = await _client.UpdateUser(UserName, Password, null, null);

                _dialogService.ShowInfoDialog($"Password changed for user {user.Login}");
            }
            catch(Exception e)
            {
                _dialogService.ShowErrorDialog(e.Message);
            }
        }
    }
}
