/*
 * Describes a user's membership in one team, with the access role and usage statistics. Each class
 * copies itself with Clone, and the membership copy nests a copy of its statistics.
 */
using System;
using Newtonsoft.Json;

namespace MiveLia.Modules.NatrixCloud.Api;

public class CloudTeamMemberStats
{
    [JsonProperty(PropertyName = "current_jobs")]
    public int CurrentJobs { get; set; }
    [JsonProperty(PropertyName = "current_models")]
    public int CurrentModels { get; set; }

    [JsonProperty(PropertyName = "storage_used")]
    public long StorageUsed { get; set; }

    [JsonProperty(PropertyName = "used_compute_credits")]
    public int ComputeCreditsUsed { get; set; }

    public CloudTeamMemberStats Clone()
    {
        return new CloudTeamMemberStats
        {
            CurrentJobs = this.CurrentJobs,
            CurrentModels = this.CurrentModels,
            StorageUsed = this.StorageUsed,
            ComputeCreditsUsed = this.ComputeCreditsUsed,
        };
    }
}

public class CloudTeamMember
{
    /// <summary>
    /// The id and name keys hold the team's id and name, not the user's, so TeamId and TeamName
    /// identify which team this entry belongs to.
    /// </summary>
    [JsonProperty(PropertyName = "id")]
    public Guid TeamId { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string TeamName { get; set; }

    [JsonProperty(PropertyName = "role")]
    public TeamAccess Access { get; set; }

    [JsonProperty(PropertyName = "statistics")]
    public CloudTeamMemberStats Stats { get; set; }

    /// <summary>
    /// Stats goes through its own Clone, so the copy's counters can change independently; a null
    /// Stats stays null.
    /// </summary>
    public CloudTeamMember Clone()
    {
        return new CloudTeamMember
        {
            TeamId = TeamId,
            TeamName = TeamName,
            Access = Access,
            Stats = Stats?.Clone()
        };
    }
}
