/*
 * Holds a training job as returned by the cloud service. It carries per-model status keyed by
 * model name, a count summary of those models, and the model picked for the job.
 * SelectedCloudModel can be built from one CloudModel by reading that model's validation metrics.
 * Each type offers Clone, and CloudJob.Clone copies arrays and calls Clone on each nested object
 * instead of sharing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MiveLia.Modules.NatrixCloud.Api;

public class SelectedCloudModel
{
    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "validation_accuracy")]
    public double ValidationAccuracy { get; set; }

    [JsonProperty(PropertyName = "validation_f1score")]
    public double ValidationF1Score { get; set; }

    [JsonProperty("parameters")]
    public int Parameters { get; set; }

    public SelectedCloudModel()
    {
    }

    /// <summary>
    /// Takes accuracy and F1 score from the model's "validation_tf" metrics set. Sets must be
    /// non-null and contain that key, or the dictionary indexer throws KeyNotFoundException.
    /// Parameters is not set here and stays 0.
    /// </summary>
    public SelectedCloudModel(string modelName, CloudModel model)
    {
        this.Name = modelName;
        this.ValidationAccuracy = model.Sets["validation_tf"].Accuracy;
        this.ValidationF1Score = model.Sets["validation_tf"].F1Score;
    }

    /// <summary>
    /// All four values are strings or numbers, so the copy is independent of the source.
    /// </summary>
    public SelectedCloudModel Clone()
    {
        return new SelectedCloudModel
        {
            Name = this.Name,
            Parameters = this.Parameters,
            ValidationF1Score = ValidationF1Score,
            ValidationAccuracy = ValidationAccuracy
        };
    }
}

public class CloudModelsSummary
{
    [JsonProperty(PropertyName = "total")]
    public int Total { get; set; }

    [JsonProperty(PropertyName = "completed")]
    public int Completed { get; set; }

    [JsonProperty(PropertyName = "failed")]
    public int Failed { get; set; }

    [JsonProperty(PropertyName = "aborted")]
    public int Aborted { get; set; }

    [JsonProperty(PropertyName = "running")]
    public int Running { get; set; }

    [JsonProperty(PropertyName = "pending")]
    public int Pending { get; set; }

    /// <summary>
    /// Copies the six counters; each is an int, so the copy shares nothing with the source.
    /// </summary>
    public CloudModelsSummary Clone()
    {
        return new CloudModelsSummary
        {
            Total = Total,
            Completed = Completed,
            Failed = Failed,
            Aborted = Aborted,
            Running = Running,
            Pending = Pending,
        };
    }
}

public class CloudJob
{
    [JsonProperty(PropertyName = "display_name")]
    public string DisplayName { get; set; }

    [JsonProperty(PropertyName = "description")]
    public string Description { get; set; }

    [JsonProperty(PropertyName = "job_id")]
    public Guid Id { get; set; }

    [JsonProperty(PropertyName = "created")]
    public DateTime CreatedUtc { get; set; }

    [JsonProperty(PropertyName = "expires")]
    public DateTime ExpiresUtc { get; set; }

    [JsonProperty(PropertyName = "updated")]
    public DateTime UpdatedUtc { get; set; }

    [JsonProperty(PropertyName = "database")]
    public Guid DatabaseBlobId { get; set; }

    [JsonProperty(PropertyName = "model_ref")]
    public Guid ModelRefBlobId { get; set; }

    [JsonProperty(PropertyName = "priority")]
    public double Priority { get; set; }

    [JsonProperty(PropertyName = "status")]
    public CloudJobStatus Status { get; set; }

    [JsonProperty(PropertyName = "status_msg")]
    public string StatusMessage { get; set; }
    
    [JsonProperty(PropertyName = "symbols")]
    public string[] Symbols { get; set; }
    
    [JsonProperty("team_id")]
    public Guid TeamId { get; set; }
    
    [JsonProperty(PropertyName = "team")]
    public string TeamName { get; set; }

    [JsonProperty("user")]
    public string User { get; set; }
    
    [JsonProperty(PropertyName = "model_status")]
    public Dictionary<string, CloudModel> Models { get; set; }

    [JsonProperty(PropertyName = "model_status_summary")]
    public CloudModelsSummary ModelsSummary { get; set; }
    
    [JsonProperty(PropertyName = "selected_model")]
    public SelectedCloudModel SelectedModel { get; set; }

    [JsonProperty(PropertyName = "worker_node")]
    public string WorkerNode { get; set; }
    
    /// <summary>
    /// Guid cannot hold null, so NullValueHandling.Ignore skips a JSON null and leaves Guid.Empty
    /// in place. DefaultValueHandling.Ignore omits the key on write while the value is Guid.Empty.
    /// </summary>
    [JsonProperty(PropertyName = "job_log", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
    public Guid JobLogId { get; set; }
    
    [JsonProperty(PropertyName = "worker_tags")]
    public string[] WorkerTags { get; set; }
    
    [JsonProperty(PropertyName = "total_size")]
    public long TotalBlobSize { get; set; }
    
    [JsonProperty(PropertyName = "used_credits")]
    public int CreditsUsed { get; set; }
    
    [JsonProperty(PropertyName = "job_log_content")]
    public string JobLogs { get; set; }
    
    /// <summary>
    /// cloneLog decides whether Models is copied at all. When true, each entry is rebuilt with
    /// CloudModel.Clone(true), including its training log; when false, Models is null in the copy.
    /// Symbols and WorkerTags are copied into new arrays, and a null array stays null through the
    /// ?. operators.
    /// </summary>
    public CloudJob Clone(bool cloneLog = true)
    {
        return new CloudJob
        {
            DisplayName = this.DisplayName,
            Description = this.Description,
            Id = this.Id,
            CreatedUtc = this.CreatedUtc,
            ExpiresUtc = this.ExpiresUtc,
            UpdatedUtc = this.UpdatedUtc,
            DatabaseBlobId = this.DatabaseBlobId,
            ModelRefBlobId = this.ModelRefBlobId,
            Symbols = this.Symbols?.ToArray(),
            TeamId = this.TeamId,
            TeamName = this.TeamName,
            User = this.User,
            Priority = this.Priority,
            Status = this.Status,
            StatusMessage = this.StatusMessage,
            Models = cloneLog ? this.Models?.ToDictionary(x => x.Key, x => x.Value.Clone(true)) : null,
            ModelsSummary = this.ModelsSummary?.Clone(),
            WorkerNode = this.WorkerNode,
            JobLogId = this.JobLogId,
            WorkerTags = this.WorkerTags?.ToArray(),
            SelectedModel = this.SelectedModel?.Clone(),
            TotalBlobSize = this.TotalBlobSize,
            CreditsUsed = this.CreditsUsed,
            JobLogs = this.JobLogs
        };
    }
}
