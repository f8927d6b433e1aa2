
/*
 * Read-only view of a team: the underlying CloudTeam model, plus its identity, subscription,
 * credit and job limits, timestamps, model summary, blob size and user count.
 */
using System;

namespace MiveLia.Modules.NatrixCloud.Api;

public interface ITeamViewModel
{
    CloudTeam Model { get; }
    Guid Id { get; }
    string Name { get; }
    string SubscriptionType { get; }
    int CreditsAvailable { get; }
    int MonthlyCreditsQuota { get; }
    int MaxConcurrentJobs { get; }
    int MaxTeamMembers { get; }
    DateTime CreatedUtc { get; }
    DateTime LastActivityUtc { get; }
    CloudModelsSummary ModelsSummary { get; }
    long TotalBlobSize { get; }
    int UserCount { get; }
    bool Custom { get; }
}
