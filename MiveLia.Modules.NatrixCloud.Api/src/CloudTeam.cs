/*
 * Describes a team with its subscription and invite list. Clone deep-copies the subscription
 * through CloudSubscription.Clone and copies the invites into a new array.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

using MiveLia.Modules.NatrixCloud.Api.JsonConverters;

namespace MiveLia.Modules.NatrixCloud.Api;

public class CloudTeam
{
    [JsonProperty(PropertyName = "id")]
    public Guid Id { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string DisplayName { get; set; }

    [JsonProperty(PropertyName = "subscription")]
    public CloudSubscription Subscription { get; set; }

    [JsonProperty(PropertyName = "invites")]
    public string[] Invites { get; set; }

    [JsonProperty(PropertyName = "created")]
    public DateTime CreatedUtc { get; set; }

    [JsonProperty(PropertyName = "updated")]
    public DateTime UpdatedUtc { get; set; }

    /// <summary>
    /// A null subscription or null invites stay null in the copy because of the ?. operators.
    /// </summary>
    public CloudTeam Clone()
    {
        return new CloudTeam()
        {
            Id = Id,
            DisplayName = DisplayName,
            Subscription = Subscription?.Clone(),
            Invites = Invites?.ToArray(),
            CreatedUtc = CreatedUtc,
            UpdatedUtc = UpdatedUtc
        };
    }
}
