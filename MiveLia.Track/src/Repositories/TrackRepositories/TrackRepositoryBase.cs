using System.ComponentModel;
using System.Runtime.CompilerServices;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;

namespace MiveLia.Track.Repositories.TrackRepositories;

using TimeInterval = Brirotra.TimeInterval;

/// <summary>Base class for concrete ITracks-classes.</summary>
public abstract class TrackRepositoryBase : ITrackRepository, ILocalTrackRepository
{
    /// <summary>
    /// Mirrors the entity's Begin and Length; the setter writes changes back to the entity so both
    /// stay in step.
    /// </summary>
    private TimeInterval _trackInterval;

    private readonly IDbContext _context;
    private readonly ITrackEntity _entity;

    /// <summary>Initializes a new instance of the <see cref="TrackRepositoryBase" /> class.</summary>
    public TrackRepositoryBase(ITrackEntity entity, IDbContext context)
    {
        _entity = entity;
        _context = context;
        // FixedFrequency tracks leave the interval at its default here; derived repositories
        // compute it from sample count and frequency.
        switch (_entity.TimeCoded)
        {
            case TimeCodedType.TimestampBegin:
            case TimeCodedType.TimestampBeginDuration:
                TrackInterval = new TimeInterval(entity.Begin, entity.Length);
                break;
            case TimeCodedType.OnlyOffset:
                TrackInterval = new TimeInterval(entity.Offset, entity.Length);
                break;
            case TimeCodedType.FixedFrequency:
                break;
            // Any TimeCodedType value not handled above is rejected at construction.
            default: throw new ArgumentOutOfRangeException();
        }

        // Only local tracks are checked for a missing payload file; the flag is set once here and
        // later updated by ScanPayload or the FileName setter.
        if (_entity is ILocalTrackEntity && !PayloadFileExists())
        {
            _entity.State |= TrackContextState.PayloadStreamMissing;
            // Raised from the constructor, so no handler can yet be attached; the flag itself is
            // what later readers see.
            RaisePropertyChanged("PayloadFileNotFound");
        }
    }

    /// <summary>A string representing the Payload format.</summary>
    public string? PayloadStreamFormat => _entity?.PayloadStreamFormat;

    /// <inheritdoc />
    public TimeCodedType TimeCodedType => _entity?.TimeCoded ?? TimeCodedType.TimestampBegin;

    /// <inheritdoc />
    public string TrackName
    {
        get => _entity.Name;
        set
        {
            if (_entity.Name != value)
            {
                _entity.Name = value;
                RaisePropertyChanged();
            }
        }
    }

    /// <inheritdoc />
    public virtual string? FileName
    {
        get => (_entity as ILocalTrackEntity)?.FileName;
        set
        {
            // A null current FileName is never replaced, so a local track without a file name
            // cannot be given one through this setter.
            if (_entity is not ILocalTrackEntity e || e.FileName == null || e.FileName == value) return;
            e.FileName = value;
            // Clears the missing flag when the new name points to an existing file; the flag is
            // never set here, so a rename to a missing file leaves it as it was.
            if (PayloadFileExists() && _entity.State.HasFlag(TrackContextState.PayloadStreamMissing))
            {
                _entity.State &= ~TrackContextState.PayloadStreamMissing;
                RaisePropertyChanged("PayloadFileNotFound");
            }

            RaisePropertyChanged();
        }
    }

    /// <inheritdoc />
    public string? SaveDescription => _entity is ILocalTrackEntity ? FileName : string.Empty;

    /// <inheritdoc />
    public TimeInterval TrackInterval
    {
        get => _trackInterval;
        set
        {
            // Writes back to the entity only when the interval actually changed, and then only the
            // fields that differ.
            if (SetProperty(ref _trackInterval, value))
            {
                // Only Begin is written back; an interval built from Offset stores the offset in
                // the entity's Begin.
                if (_entity.Begin != value.Begin) _entity.Begin = value.Begin;
                if (_entity.Length != value.Length) _entity.Length = value.Length;
            }
        }
    }

    /// <inheritdoc />
    public virtual RepositoryMode Mode => RepositoryMode.Readonly;

    /// <summary><c>true</c> if the track need a full scan.</summary>
    public bool FullPayloadScanNeeded => _entity.State.HasFlag(TrackContextState.FullPayloadScanNeeded);

    /// <inheritdoc />
    public bool PayloadFileNotFound => _entity.State.HasFlag(TrackContextState.PayloadStreamMissing);

    /// <inheritdoc />
    public bool CheckPayloadHash()
    {
        using var stream = _context.OpenPayloadStream(_entity, false, false);
        // The comparison is case sensitive, so it matches only when the stored hash uses the same
        // hex casing as Md5Helper.
        return Md5Helper.GetMd5Hash(stream) == _entity.PayloadMd5;
    }

    /// <inheritdoc />
    public void ScanPayload()
    {
        var exists = PayloadFileExists();

        // Only flips the missing flag when the state changed, so PayloadFileNotFound is raised
        // once per transition.
        switch (exists)
        {
            case false when !_entity.State.HasFlag(TrackContextState.PayloadStreamMissing):
                _entity.State |= TrackContextState.PayloadStreamMissing;
                RaisePropertyChanged("PayloadFileNotFound");
                break;
            case true when _entity.State.HasFlag(TrackContextState.PayloadStreamMissing):
                _entity.State &= ~TrackContextState.PayloadStreamMissing;
                RaisePropertyChanged("PayloadFileNotFound");
                break;
        }

        // Runs even when the file is missing; each override checks PayloadFileNotFound itself.
        ScanPayloadInternal();
        _entity.State &= ~TrackContextState.FullPayloadScanNeeded;
    }

    /// <summary>Scan for Payload information.</summary>
    protected abstract void ScanPayloadInternal();

    /// <summary>The repository got disposed.</summary>
    /// <param name="disposing"><c>true</c> if the calling code is disposing it.</param>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #region INotifyPropertyChanged

    /// <summary>The property changed event</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Raises the <see cref="PropertyChanged" /> event</summary>
    /// <param name="propertyName">Name of the property.</param>
    protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>Sets the property.</summary>
    /// <typeparam name="T">The type of the field.</typeparam>
    /// <param name="field">Reference to the field.</param>
    /// <param name="value">The new value.</param>
    /// <param name="propertyName">Name of the property, set to default value.</param>
    /// <returns><c>true</c> if the value was changed.</returns>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values return false without raising PropertyChanged, which callers use to skip
        // writing back to the entity.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        RaisePropertyChanged(propertyName);
        return true;
    }

    #endregion

    /// <summary>Get the uri to the Payload</summary>
    /// <returns>The uri to payload or null if not available.</returns>
    public Uri? GetVideoSource() => _context.TryGetPayloadUri(_entity);

    /// <inheritdoc />
    public bool IsLocal => _entity is ILocalTrackEntity;

    /// <inheritdoc />
    public bool PayloadFileExists() => _context.PayloadFileExists(_entity);

    /// <inheritdoc />
    public void RemoveTrack()
    {
        // A track without a timeline is left alone.
        _entity.Timeline?.Tracks.Remove(_entity);
    }
}
