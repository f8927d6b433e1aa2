using MiveLia.Track.Context;
using System;
using System.ComponentModel;
using Brirotra;

namespace MiveLia.Track.Repositories;

/// <summary>
/// Implements IDisposable, so whoever creates a repository must dispose it.
/// </summary>
public interface ITrackRepository : INotifyPropertyChanged, IDisposable
{
    string TrackName { get; set; }

    string SaveDescription { get; }

    string PayloadStreamFormat { get; }

    /// <summary>
    /// Interval, meaning from to exclusive Begin of last sample.
    /// Or from to exclusive Begin + Length of last sample, is not explicitly defined.
    /// </summary>
    TimeInterval TrackInterval { get; }

    /// <summary>
    /// Readonly, Writable or PreviewOnly; check it before calling any writing member.
    /// </summary>
    RepositoryMode Mode { get; }

    /// <summary>
    /// Signals that the Track Repository data is newer than the cached (stored in the timeline interface) track state.
    /// Caller should call ScanPayload to update.
    /// </summary>
    bool FullPayloadScanNeeded { get; }

    bool PayloadFileNotFound { get; }

    TimeCodedType TimeCodedType { get; }

    bool CheckPayloadHash();

    void ScanPayload();
    void RemoveTrack();
}
