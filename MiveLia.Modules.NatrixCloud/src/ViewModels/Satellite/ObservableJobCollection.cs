/*
 * Keeps a bound list of JobViewModel items in step with job data, matching jobs by Id and updating
 * existing items in place. Client must be set before Sync meets a new job, because each new
 * JobViewModel reads Client.UserName while it is constructed.
 */
using System;

using MiveLia.Modules.NatrixCloud.Api;

using JobInfo = MiveLia.Modules.NatrixCloud.Api.CloudJob;

namespace MiveLia.Modules.NatrixCloud.ViewModels.Satellite
{
    class ObservableJobCollection : ObservableSyncCollection<JobInfo, JobViewModel, Guid>
    {
        public IClientApi Client { get; set; }

        protected override Guid GetKey(JobInfo model)
        {
            return model.Id;
        }

        protected override Guid GetKey(JobViewModel viewModel)
        {
            return viewModel.JobId;
        }

        protected override void Update(JobViewModel viewModel, JobInfo model)
        {
            viewModel.Update(model);
        }

        protected override JobViewModel Create(JobInfo model)
        {
            return new JobViewModel(Client, model);
        }
    }
}
