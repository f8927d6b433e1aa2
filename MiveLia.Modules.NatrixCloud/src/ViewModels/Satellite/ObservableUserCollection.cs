/*
 * Keeps a bound list of UserViewModel items in step with user data through the base Sync, matching
 * users by Login as a case-sensitive key and creating view models for new logins.
 */
using MiveLia.Modules.NatrixCloud.Api;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class ObservableUserCollection : ObservableSyncCollection<CloudUser, UserViewModel, string>
    {

        protected override string GetKey(CloudUser model)
        {
            return model.Login;
        }

        protected override string GetKey(UserViewModel viewModel)
        {
            return viewModel.Login;
        }

        protected override void Update(UserViewModel viewModel, CloudUser model)
        {
            viewModel.Update(model);
        }

        protected override UserViewModel Create(CloudUser model)
        {
            return new UserViewModel(model);
        }
    }
}
