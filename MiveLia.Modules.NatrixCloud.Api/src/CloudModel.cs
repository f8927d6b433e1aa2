/*
 * Describes one trained model inside a job: its status and timing, evaluation metrics per data set
 * keyed by set name, and training curves. Metrics cover classification (accuracy, F1, confusion
 * matrix), anomaly thresholds and regression errors, and absent values stay at zero or null.
 * CloudModel.Clone copies the metrics dictionary entry by entry, and copies the log only when
 * asked, so callers can take lighter copies without the curve arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using MiveLia.Modules.NatrixCloud.Api.JsonConverters;

namespace MiveLia.Modules.NatrixCloud.Api;

public class RegressionEvals
{
    [JsonProperty(PropertyName = "mae")]
    public double MeanAbsoluteError { get; set; }
    
    [JsonProperty(PropertyName = "mse")]
    public double MeanSquareError { get; set; }
    
    [JsonProperty(PropertyName = "rmse")]
    public double RootMeanSquaredError { get; set; }
    
    [JsonProperty(PropertyName = "rsquare")]
    public double RSquare { get; set; }
}

public class CloudModelMetrics
{
    [JsonProperty(PropertyName = "accuracy")]
    public double Accuracy { get; set; }

    [JsonProperty(PropertyName = "f1_score")]
    public double F1Score { get; set; }

    [JsonProperty(PropertyName = "confusion_matrix")]
    public List<double[]> Matrix { get; set; }
    
    /// <summary>
    /// A double cannot hold null, so NullValueHandling.Ignore makes a JSON null leave these values
    /// at 0 instead of failing the read.
    /// </summary>
    [JsonProperty(PropertyName = "anomaly_threshold_percentage", NullValueHandling = NullValueHandling.Ignore)]
    public double AnomalyThresholdPercentage { get; set; }
    
    [JsonProperty(PropertyName = "anomaly_threshold", NullValueHandling = NullValueHandling.Ignore)]
    public double AnomalyThreshold { get; set; }
    
    [JsonProperty(PropertyName = "regression_evals", NullValueHandling = NullValueHandling.Ignore)]
    public RegressionEvals RegressionEvals { get; set; }
    
    [JsonProperty(PropertyName = "residuals_max", NullValueHandling = NullValueHandling.Ignore)]
    public double[] ResidualsMax { get; set; }
    
    [JsonProperty(PropertyName = "residuals_avg", NullValueHandling = NullValueHandling.Ignore)]
    public double[] ResidualsAvg { get; set; }

    /// <summary>
    /// Each confusion-matrix row is copied into a new array. RegressionEvals and the two residual
    /// arrays are assigned as references, so the copy and the source share them.
    /// </summary>
    public CloudModelMetrics Clone()
    {
        return new CloudModelMetrics
        {
            Accuracy = Accuracy,
            F1Score = F1Score,
            Matrix = this.Matrix?.Select(x => x.ToArray()).ToList(),
            AnomalyThresholdPercentage = this.AnomalyThresholdPercentage,
            AnomalyThreshold = this.AnomalyThreshold,
            RegressionEvals = this.RegressionEvals,
            ResidualsMax = this.ResidualsMax,
            ResidualsAvg = this.ResidualsAvg
        };
    }
}

/// <summary>
/// Training curves, one array of numbers per metric. Keys the service omits leave their array null.
/// </summary>
public class CloudModelLog
{
    [JsonProperty(PropertyName = "loss")]
    public double[] Loss { get; set; }

    [JsonProperty(PropertyName = "accuracy")]
    public double[] Accuracy { get; set; }
    
    [JsonProperty(PropertyName = "val_loss")]
    public double[] ValidationLoss { get; set; }

    [JsonProperty(PropertyName = "val_accuracy")]
    public double[] ValidationAccuracy { get; set; }
    
    [JsonProperty(PropertyName = "box_loss")]
    public double[] BoxLoss { get; set; }
    [JsonProperty(PropertyName = "cls_loss")]
    public double[] ClsLoss { get; set; }
    [JsonProperty(PropertyName = "dfl_loss")]
    public double[] DflLoss { get; set; }

    /// <summary>
    /// ToArray gives each curve its own array, so changing the copy leaves the source untouched; a
    /// null array stays null.
    /// </summary>
    public CloudModelLog Clone()
    {
        return new CloudModelLog
        {
            Loss = this.Loss?.ToArray(),
            Accuracy = this.Accuracy?.ToArray(),
            ValidationLoss = this.ValidationLoss?.ToArray(),
            ValidationAccuracy = this.ValidationAccuracy?.ToArray(),
            BoxLoss = this.BoxLoss?.ToArray(),
            ClsLoss = this.ClsLoss?.ToArray(),
            DflLoss = this.DflLoss?.ToArray()
        };
    }
}

public class CloudModel
{
    [JsonProperty(PropertyName = "status")]
    public CloudJobStatus Status { get; set; }

    [JsonProperty(PropertyName = "status_msg")]
    public string StatusMessage { get; set; }

    [JsonProperty(PropertyName = "parameters")]
    public int Parameters { get; set; }

    [JsonProperty(PropertyName = "current_epoch")]
    public int CurrentEpoch { get; set; }
    
    [JsonProperty(PropertyName = "started")]
    public DateTime StartedUtc { get; set; }

    /// <summary>
    /// StoppedUtc is nullable, so a model with no stop time reads as null. StartedUtc stays at
    /// DateTime.MinValue when the key is missing.
    /// </summary>
    [JsonProperty(PropertyName = "stopped")]
    public DateTime? StoppedUtc { get; set; }
    
    /// <summary>
    /// Maps a data set name to its metrics; SelectedCloudModel's constructor reads the
    /// "validation_tf" entry from here.
    /// </summary>
    [JsonProperty(PropertyName = "set")]
    public Dictionary<string, CloudModelMetrics> Sets { get; set; }
    
    [JsonProperty(PropertyName = "model_blob")]
    public Guid ModelBlob { get; set; }
    
    [JsonProperty(PropertyName = "eval_blob")]
    public Guid EvalBlob { get; set; }
    
    [JsonProperty(PropertyName = "log")]       
    public CloudModelLog Log { get; set; }
    
    /// <summary>
    /// With cloneLog false the copy has a null Log, which skips copying the curve arrays. Sets,
    /// when present, is rebuilt with each metrics entry passed through CloudModelMetrics.Clone.
    /// </summary>
    public CloudModel Clone(bool cloneLog = true)
    {
        return new CloudModel
        {
            Status = this.Status,
            StatusMessage = this.StatusMessage,
            Parameters = this.Parameters,
            CurrentEpoch = this.CurrentEpoch,
            StartedUtc = StartedUtc,
            StoppedUtc = this.StoppedUtc,
            Sets = this.Sets?.ToDictionary(x => x.Key, x => x.Value.Clone()),
            ModelBlob = this.ModelBlob,
            EvalBlob = this.EvalBlob,
            Log = cloneLog ? this.Log?.Clone() : null
        };
    }
}
