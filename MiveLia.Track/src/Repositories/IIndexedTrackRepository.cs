using System;
using System.Collections.Generic;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using Brirotra;

namespace MiveLia.Track.Repositories;

public interface IIndexedTrackRepository<TSample> : ITrackRepository
{
    Shape Shape { get; }

    /// <summary>
    /// Valid start indices for Read run from 0 to SampleCount - 1.
    /// </summary>
    int SampleCount { get; }

    /// <summary>
    /// A Span cannot be kept in a field or across an await; copy it to keep samples.
    /// </summary>
    Span<TSample> Read(int startIndex, int count);

    void ReplaceAll(IEnumerable<TSample> values);

    void CreatePayload(IEnumerable<TSample> values, params object[] args);

    IEnumerable<string> GetFeatureLabels();

    void Clear();

    void Append(IEnumerable<TSample> values);

    /// <summary>
    /// Running statistics. 
    /// It is best practice for the Repository to keep this up-to-date dynamically.
    /// </summary>
    IRunningStatistics Statistics { get; }
}
