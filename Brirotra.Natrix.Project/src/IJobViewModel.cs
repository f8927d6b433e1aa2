/*
 * Job view model with a Guid Id that loads from and updates a Job.
 */
using System;

namespace Brirotra.Natrix.Project
{
    public interface IJobViewModel
    {
        Guid Id { get; set; }

        void LoadModel(Job model);

        void UpdateModel(Job model);
    }
}
