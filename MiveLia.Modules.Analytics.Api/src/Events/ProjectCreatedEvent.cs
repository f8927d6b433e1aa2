/*
 * Ties the ProjectCreated name to a project creation payload; the constructor's parameter type
 * fixes the pairing.
 */
using MiveLia.Modules.Analytics.Api.AnalyticsEventArgs;
using MiveLia.Modules.Analytics.Api.Constants;

namespace MiveLia.Modules.Analytics.Api.Events;

public class ProjectCreatedEvent : AnalyticsEventBase
{
    public ProjectCreatedEvent(ProjectCreatedEventArgs eventArgs) : base(Constants.Events.ProjectCreated, eventArgs)
    {
    }
}
