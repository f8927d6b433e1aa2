/*
 * Holds a job's Guid for binding. The Guid is Guid.Empty until LoadModel copies it from a Job, and
 * UpdateModel writes it back. There is no project reference, so changing Id raises a change
 * notification but does not mark any project as modified.
 */
using Brirotra.Natrix.Project;
using Prism.Mvvm;
using System;

namespace MiveLia.Modules.NatrixProject.ViewModels
{
    public class JobViewModel : BindableBase, IJobViewModel
    {
        public Guid Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public JobViewModel()
        {
            _id = Guid.Empty;
        }

        public void LoadModel(Job model)
        {
            Id = model.Id;
        }

        public void UpdateModel(Job model)
        {
            model.Id = Id;
        }

        private Guid _id;
    }
}
