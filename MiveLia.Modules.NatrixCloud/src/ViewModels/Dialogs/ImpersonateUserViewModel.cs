/*
 * Backs a dialog where the user picks one team membership of a cloud user, and it returns that
 * user's name to the caller. On open, the client passed under "Client" loads the user and team
 * lists, and each user-team pair becomes one row in Users. Picking a row enables accept, which
 * closes with OK. Cancel closes with no parameters.
 */
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Dialogs
{
    internal class ImpersonateUserViewModel : BindableBase, IDialogAware
    {
        #region Fields

        IClientApi _client;
        ISystemDialogService _dialogService;
        /// <summary>
        /// Null until a row is picked, and while null the accept command stays disabled.
        /// </summary>
        TeamMembershipViewModel _selected;

        #endregion

        #region Properties

        private string _title;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public DialogCloseListener RequestClose { get; }

        public DelegateCommand CancelDialogCommand { get; set; }

        public DelegateCommand AcceptDialogCommand { get; set; }


        /// <summary>
        /// One entry per membership, so a user in three teams appears three times, each with its
        /// own team name.
        /// </summary>
        public ObservableCollection<TeamMembershipViewModel> Users { get; }

        public TeamMembershipViewModel Selected 
        { 
            get => _selected;
            // The callback runs only when the value actually changes, and it makes the accept
            // button re-check Selected != null.
            set => SetProperty(ref _selected, value, () =>
            {
                AcceptDialogCommand.RaiseCanExecuteChanged();
            });
        }
        #endregion

        #region Construction

        public ImpersonateUserViewModel(ISystemDialogService dialogService)
        {
            Title = "Impersonate User";

            _dialogService = dialogService;
            Users = new ObservableCollection<TeamMembershipViewModel>();
            
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);

            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, () => Selected != null);
        }

        private async void OnAcceptDialog()
        {
            try
            {
                var parameters = new DialogParameters();
                // Only the user name is returned, so the caller cannot tell which team's row was
                // picked.
                parameters.Add("User", Selected.UserName);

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
                // This is set before the awaits so the view can show progress, and the finally
                // block clears it after both success and failure.
                IsLoading = true;
                var users = await _client.GetUserList();
                // Teams are keyed by Id for a lookup per membership. Duplicate Ids make
                // ToDictionary throw, which lands in the catch below.
                var teams = (await _client.GetTeamList()).ToDictionary(x => x.Id);

                foreach (var user in users)
                {
                    foreach (var item in user.Teams)
                    {
                        TeamMembershipViewModel vm = new TeamMembershipViewModel();
                        teams.TryGetValue(item.TeamId, out var currentTeam);
                        // A membership whose team Id is not in the team list still gets a row,
                        // labelled "UNKNOWN".
                        vm.Update(item, currentTeam?.DisplayName ?? "UNKNOWN", user);
                        Users.Add(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                _dialogService.ShowErrorDialog(ex.Message);
            }
            finally { IsLoading = false; }

        }

        #endregion
    }
}
