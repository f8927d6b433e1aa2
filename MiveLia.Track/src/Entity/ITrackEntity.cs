using System;
using Brirotra;
using MiveLia.Track.Context;

namespace MiveLia.Track.Entity;

public interface ITrackEntity
{
    Guid Id { get; set; }

    string Name { get; set; }

    /// <summary>
    /// Bit flags, so FullPayloadScanNeeded and PayloadStreamMissing can be set together.
    /// </summary>
    TrackContextState State { get; set; }

    /// <summary>
    /// With FixedFrequency, sample n starts at Offset + n / Frequency; 32 Hz with a 0.5 s offset
    /// puts sample 64 at 2.5 s.
    /// </summary>
    TimeCodedType TimeCoded { get; }

    /// <summary>
    /// One of the PayloadStreamFormats constants, or null when unset.
    /// </summary>
    string? PayloadStreamFormat { get; set; }

    string? PayloadMd5 { get; set; }

    /// <summary>
    /// Offset of all samples relative the derived time (sample number / frequency).
    /// </summary>
    TimeSpan Offset { get; set; }

    /// <summary>
    /// Time to wait between samples. Ex. 32hz = a sample every 31.25ms.
    /// </summary>
    double Frequency { get; set; }

    TimeSpan Length { get; set; }

    TimeSpan Begin { get; set; }

    TrackValueType ValueType { get; }
    ValueRange ValueTypeRange { get; }
    int Count { get; set; }

    /// <summary>
    /// Running statistics. NaN values are not counted.
    /// </summary> 
    IRunningStatistics Statistics { get; set; }

    /// <summary>
    ///  Is track data is labeling data and which values represents labels?
    /// </summary>  
    bool IsLabelDataTrack { get; set; }

    /// <summary>
    /// Count of each label
    /// </summary>   
    IDictionary<string, LabelStats>? LabelsHistogram { get; set; }

    Shape Shape { get; set; }

    ITimelineEntity Timeline { get; }
}
