/*
 * Describes a stored blob as the cloud service sends it in JSON. Newtonsoft maps each snake_case
 * key onto a property, and Clone returns a copy with the same values.
 */
using System;
using Newtonsoft.Json;

namespace MiveLia.Modules.NatrixCloud.Api;

public enum BlobStatus
{
    Created,
    Uploaded
}

public class CloudBlob
{
    [JsonProperty(PropertyName = "blob_id")]
    public Guid Id { get; set; }

    [JsonProperty(PropertyName = "display_name")]
    public string DisplayName { get; set; }

    [JsonProperty(PropertyName = "created")]
    public DateTime CreatedUtc { get; set; }

    [JsonProperty(PropertyName = "status")]
    public BlobStatus Status { get; set; }

    [JsonProperty(PropertyName = "expires")]
    public DateTime ExpiresUtc { get; set; }

    [JsonProperty(PropertyName = "size")]
    public double Size { get; set; }

    /// <summary>
    /// TeamId is nullable, so a missing or null team_id reads as null rather than as an empty Guid.
    /// </summary>
    [JsonProperty("team_id")]
    public Guid? TeamId { get; set; }

    [JsonProperty("user")]
    public string User { get; set; }

    /// <summary>
    /// Every property is a value type or an immutable string, so assigning each one gives a copy
    /// that can be changed without touching the source.
    /// </summary>
    public CloudBlob Clone()
    {
        return new CloudBlob
        {
            Id = this.Id,
            DisplayName = this.DisplayName,
            CreatedUtc = this.CreatedUtc,
            Status = this.Status,
            ExpiresUtc = this.ExpiresUtc,
            Size = this.Size,
            TeamId = this.TeamId,
            User = this.User
        };
    }
}
