/*
 * Describes a user account with its team memberships. IsSystemAdminJsonConverter turns the group
 * key into a bool, and Clone copies each membership through CloudTeamMember.Clone.
 */
using System;
using Newtonsoft.Json;

using System.Linq;
using MiveLia.Modules.NatrixCloud.Api.JsonConverters;

namespace MiveLia.Modules.NatrixCloud.Api;

public class CloudUser
{
    [JsonProperty(PropertyName = "username")]
    public string Login { get; set; }

    [JsonProperty(PropertyName = "verified")]
    public bool Verified { get; set; }

    /// <summary>
    /// Only "admin" or "user", in any letter case, are accepted here. Any other value makes
    /// deserialization throw FormatException, and writing this property throws
    /// NotImplementedException.
    /// </summary>
    [JsonProperty(PropertyName = "group")]
    [JsonConverter(typeof(IsSystemAdminJsonConverter))]
    public bool IsSystemAdministrator { get; set; }

    [JsonProperty(PropertyName = "teams")]
    public CloudTeamMember[] Teams { get; set; }

    [JsonProperty(PropertyName = "created")]
    public DateTime CreatedUtc { get; set; }

    [JsonProperty(PropertyName = "updated")]
    public DateTime UpdatedUtc { get; set; }

    [JsonProperty(PropertyName = "last_login")]
    public DateTime? LastLoginUtc { get; set; }

    [JsonProperty(PropertyName = "default_team_id")]
    public Guid? DefaultTeamId { get; set; }

    /// <summary>
    /// Teams is passed to Select without a null check, so it must be non-null before Clone is
    /// called.
    /// </summary>
    public CloudUser Clone()
    {
        return new CloudUser
        {
            Login = Login,
            Verified = Verified,
            IsSystemAdministrator = IsSystemAdministrator,
            Teams = Teams.Select(x => x.Clone()).ToArray(),
            CreatedUtc = CreatedUtc,
            UpdatedUtc = UpdatedUtc,
            LastLoginUtc = LastLoginUtc,
        };
    }
}
