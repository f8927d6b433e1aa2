/*
 * Manages the system administrator list and opens the blob list document. It keeps a cached array
 * of all users and shows only the administrators through SystemAdmins. Demoting a user and adding
 * one through the dialog both replace the matching cached user by Login and then call Update with
 * no argument to filter the cache again. Update must first be called with a user array, because
 * both commands read the cache.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.NatrixCloud.Api;
using MiveLia.Modules.NatrixCloud.ViewModels.Documents;
using MiveLia.Modules.NatrixCloud.ViewModels.Satellite;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Panels
{
    internal class SystemAdminPanelViewModel : BindableBase
    {
        private ISystemDialogService _dialogService;
        private IClientApi _client;
        private readonly IDocumentService _documentService;
        /// <summary>
        /// The full user list set by Update(users); the admin view and the add dialog are both
        /// built from it.
        /// </summary>
        private CloudUser[] _users;

        public ObservableUserCollection SystemAdmins { get; }

        public ICommand ShowAddSystemAdminDialogCommand { get; }
        public ICommand DemoteSystemAdminCommand { get; }
        public ICommand ShowAllBlobsDocumentCommand { get; }


        public SystemAdminPanelViewModel(ISystemDialogService dialogService, IClientApi client, IDocumentService documentService)
        {
            _dialogService = dialogService;
            _client = client;
            _documentService = documentService;
            SystemAdmins = new ObservableUserCollection();
            ShowAddSystemAdminDialogCommand = new DelegateCommand(ShowAddSystemAdminDialog);
            DemoteSystemAdminCommand = new DelegateCommand<string>(DemoteSystemAdmin);
            ShowAllBlobsDocumentCommand = new DelegateCommand(ShowAllBlobsDocument);
        }

        private void ShowAllBlobsDocument()
        {
            // An existing blob list document is reused, so at most one is opened from this panel.
            BlobListDocumentViewModel doc = _documentService.Documents.OfType<BlobListDocumentViewModel>().FirstOrDefault();

            if(doc != null)
            {
                doc.IsActive = true;
            }
            else
            {
                IContainerExtension container = ContainerLocator.Current;
                // The other services come from the container, but the client is this panel's, so
                // the document polls with the same connection.
                doc = new BlobListDocumentViewModel(container.Resolve<IDocumentService>(), container.Resolve<ISystemDialogService>(), container.Resolve<ITaskService>(), _client);
                _documentService.Documents.Add(doc);
                doc.IsActive = true;
            }
        }

        private async void DemoteSystemAdmin(string user)
        {
            // Users cannot demote themselves; the check compares with the client's current
            // UserName.
            if(user == _client.UserName)
            {
                _dialogService.ShowErrorDialog($"You can't demote yourself.\nAnother system administrator has to do it.");
                return;
            }

            var answer = _dialogService.ShowQuestionDialog($"Are you sure you want to remove\nSystem Administrator Privileges\nfrom user {user}", MessageBoxButton.OKCancel, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false, null, "Remove admin privileges");

            if (answer.Result != ButtonResult.OK)
                return;

            try
            {
                // The server's returned user replaces each cached entry with the same Login, so
                // its IsSystemAdministrator value decides whether it stays listed.
                CloudUser updated = await _client.UpdateUser(user, null, null, false);

                // If no cached Login matches, the cache is left as it was.
                for (int i = 0; i < _users.Length; i++)
                {
                    if (_users[i].Login == updated.Login)
                        _users[i] = updated;
                }

                Update();
            }
            catch (Exception e)
            {
                _dialogService.ShowErrorDialog(e.Message);
            }
        }

        private void ShowAddSystemAdminDialog()
        {
            DialogParameters pars = new DialogParameters()
            {
                { "Client", _client },
                { "Users", _users.Where(x => x.Verified).ToArray() }
            };

            _dialogService.ShowDialog("MiveLia/Modules/NatrixCloud/Dialogs/SelectAdminUserDialog", pars, result =>
            {
                if (result.Result != ButtonResult.OK)
                    return;

                // The dialog hands back the chosen user under the "User" key.
                CloudUser user = result.Parameters.GetValue<CloudUser>("User");

                for (int i = 0; i < _users.Length; i++)
                {
                    if (_users[i].Login == user.Login)
                        _users[i] = user;
                }

                Update();
            });
        }

        public void Update(CloudUser[] users = null)
        {
            // A null argument keeps the previous cache. Example: Update() after a demotion filters
            // the edited array again without fetching users.
            if (users is not null)
                _users = users;

            // Only users whose IsSystemAdministrator is true are passed to Sync.
            SystemAdmins.Sync(_users.Where(x => x.IsSystemAdministrator));
        }
    }
}
