using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Repositories.TrackRepositories;

/// <summary>Base class for track repositories whose samples are read by index.</summary>
public abstract class IndexedRepositoryBase<T> : TrackRepositoryBase, IIndexedTrackRepository<T>
{
    private readonly ITrackEntity _entity;
    private int _sampleCount;

    /// <summary>Initializes a new instance of the <see cref="IndexedRepositoryBase{T}" /> class.</summary>
    protected IndexedRepositoryBase(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
        _entity = entity;
    }

    /// <inheritdoc />
    public Shape Shape => _entity.Shape;

    /// <summary>Number of samples; a change is written to the entity's Count.</summary>
    public int SampleCount
    {
        get => _sampleCount;
        protected set
        {
            if (_sampleCount == value) return;
            _sampleCount = value;
            _entity.Count = value;
            OnSampleCountChanged();
        }
    }

    /// <summary>Running statistics, kept in the entity.</summary>
    public RunningStatistics Statistics
    {
        get => _entity.Statistics as RunningStatistics;
        protected set => _entity.Statistics = value;
    }

    IRunningStatistics IIndexedTrackRepository<T>.Statistics => Statistics;

    /// <summary>Called after SampleCount changed.</summary>
    protected virtual void OnSampleCountChanged() => RaisePropertyChanged(nameof(SampleCount));

    /// <inheritdoc />
    public abstract Span<T> Read(int startIndex, int count);

    /// <inheritdoc />
    public virtual void ReplaceAll(IEnumerable<T> values) => throw new NotSupportedException();

    /// <summary>
    /// Counts the new samples and marks the track for a full scan; derived classes write the payload.
    /// </summary>
    public virtual void CreatePayload(IEnumerable<T> values, params object[] args)
    {
        SampleCount = values.Count();
        _entity.State |= TrackContextState.FullPayloadScanNeeded;
    }

    /// <inheritdoc />
    public IEnumerable<string> GetFeatureLabels() => GetFeatureLabelsFromShape(Shape);

    /// <summary>One label per feature of the shape, e.g. f0_f1 for unnamed indices.</summary>
    protected static IEnumerable<string> GetFeatureLabelsFromShape(Shape shape) =>
        VirtualRepositoryBase<T>.GetFeatureLabelsFromShape(shape);

    /// <inheritdoc />
    public virtual void Clear() => throw new NotSupportedException();

    /// <inheritdoc />
    public virtual void Append(IEnumerable<T> values) => throw new NotSupportedException();
}
