/*
 * Describes a team's subscription: its limits, the compute credits used so far with a per-user
 * usage list, a model count summary and a storage total. Clone copies the usage list entry by
 * entry and the model summary through its own Clone.
 */
using System;
using Newtonsoft.Json;

using System.Linq;

namespace MiveLia.Modules.NatrixCloud.Api;

public class CreditUsage
{
    [JsonProperty(PropertyName = "when")]
    public DateTime TimeUtc { get; set; }

    [JsonProperty(PropertyName = "username")]
    public string User { get; set; }

    [JsonProperty(PropertyName = "credits")]
    public int Credits { get; set; }

    /// <summary>
    /// All three values are immutable or value types, so the copy is independent.
    /// </summary>
    public CreditUsage Clone()
    {
        return new CreditUsage
        {
            TimeUtc = this.TimeUtc,
            User = this.User,
            Credits = this.Credits,
        };
    }
}

public class CloudSubscription
{
    [JsonProperty(PropertyName = "type")]
    public string SubscriptionType { get; set; }

    [JsonProperty(PropertyName = "max_users")]
    public int MaxUsers { get; set; }

    [JsonProperty(PropertyName = "max_concurrent")]
    public int MaxConcurrentJobs { get; set; }

    /// <summary>
    /// The quota arrives under the max_compute key, while the amount used arrives under
    /// used_compute_credits.
    /// </summary>
    [JsonProperty(PropertyName = "max_compute")]
    public int MonthlyCreditsQuota { get; set; }

    [JsonProperty(PropertyName = "used_compute_credits")]
    public int UsedCompute { get; set; }

    [JsonProperty(PropertyName = "credits")]
    public CreditUsage[] CreditUsage { get; set; }

    [JsonProperty(PropertyName = "model_summary")]
    public CloudModelsSummary Models { get; set; }

    [JsonProperty(PropertyName = "storage")]
    public long TotalStorage { get; set; }

    [JsonProperty(PropertyName = "member_count")]
    public int MemberCount { get; set; }

    [JsonProperty(PropertyName = "custom")]
    public bool Custom { get; set; }

    /// <summary>
    /// CreditUsage gets a new array of cloned entries, so editing a usage entry in the copy leaves
    /// the source alone. A null list stays null.
    /// </summary>
    public CloudSubscription Clone()
    {
        return new CloudSubscription()
        {
            SubscriptionType = this.SubscriptionType,
            MaxUsers = this.MaxUsers,
            MaxConcurrentJobs = this.MaxConcurrentJobs,
            MonthlyCreditsQuota = this.MonthlyCreditsQuota,
            UsedCompute = this.UsedCompute,
            CreditUsage = this.CreditUsage?.Select(x => x.Clone()).ToArray(),
            Models = this.Models?.Clone(),
            MemberCount = this.MemberCount,
            TotalStorage = this.TotalStorage,
            Custom = this.Custom,
        };
    }
}
