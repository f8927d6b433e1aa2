/*
 * Keeps a bound list of TeamViewModel items in step with team data through the base Sync. Teams
 * are matched by Id, existing items are updated in place and new ones are built from the team
 * model.
 */
using System;

using MiveLia.Modules.NatrixCloud.Api;


namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class ObservableTeamCollection : ObservableSyncCollection<CloudTeam, TeamViewModel, Guid>
    {

        protected override Guid GetKey(CloudTeam model)
        {
            return model.Id;
        }

        protected override Guid GetKey(TeamViewModel viewModel)
        {
            return viewModel.Id;
        }

        protected override void Update(TeamViewModel viewModel, CloudTeam model)
        {
            viewModel.Update(model);
        }

        protected override TeamViewModel Create(CloudTeam model)
        {
            return new TeamViewModel(model);
        }
    }
}
