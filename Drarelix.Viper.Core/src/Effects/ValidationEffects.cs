/*
 * Runs project linking through the validation service and reports the outcome as a message. Both
 * effects make the same service call and differ only in what the resulting messages are keyed by.
 */
using System;
using System.Threading.Tasks;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;

namespace Drarelix.Viper.Core.Effects
{
    public static class ValidationEffects
    {
        /// <summary>
        /// Results and failures are keyed by the id of the project that was passed in, so handlers
        /// know which project the link results describe.
        /// </summary>
        public static Task LinkProjectAsync(EffectContext<IValidationService, Message> context, Project project, Model.HardwareDevices.Hardware hardware)
        {
            return context.ExecuteAsync(
                service => service.LinkProjectAsync(project, hardware),
                onSuccess: (LinkResults results) => new Message.OnLinkProjectSucceeded(project.Id, results),
                onFailure: (Exception exception) => new Message.OnLinkProjectFailed(project.Id, exception)
            );
        }

        /// <summary>
        /// Results and failures are keyed by the caller's background task id instead of a project
        /// id, so the handler can match them to that task.
        /// </summary>
        public static Task LinkNewProjectAsync(EffectContext<IValidationService, Message> context, Project project, Model.HardwareDevices.Hardware hardware, BackgroundTaskId taskId)
        {
            return context.ExecuteAsync(
                service => service.LinkProjectAsync(project, hardware),
                onSuccess: (LinkResults results) => new Message.OnLinkNewProjectSucceeded(taskId, results),
                onFailure: (Exception exception) => new Message.OnLinkNewProjectFailed(taskId, exception)
            );
        }
    }
}
