using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using NumSharp;

namespace MiveLia.Track.Repositories.TrackRepositories
{

  /// <summary>
  /// Sample type for a fixed-rate track stored as a .npy array whose first axis counts the samples.
  /// Offset and Frequency are kept in the entity, as in the fixed-frequency CSV repository.
  /// </summary>
  public class NumpyDataFileRepository : IndexedRepositoryBase<float[]>,
    IFrequencyDataTrackRepository
  {
    private float[][] _fileData;
    private readonly IDbContext _context;
    private readonly ITrackEntity _entity;

    public TimeSpan Offset
    {
      get => _entity.Offset;
      set
      {
        if (_entity.Offset != value)
        {
          _entity.Offset = value;
          UpdateTrackInterval();
          RaisePropertyChanged(nameof(Offset));
        }
      }
    }

    public double Frequency
    {
      get => _entity.Frequency;
      set
      {
        if (_entity.Frequency != value)
        {
          _entity.Frequency = value;
          UpdateTrackInterval();
          RaisePropertyChanged(nameof(Frequency));
        }
      }
    }

    public NumpyDataFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
      _context = context;
      _entity = entity;
      SampleCount = entity.Count;
      UpdateTrackInterval();
    }

    /// <summary>
    /// The count is cut to the samples that remain after startIndex.
    /// </summary>
    public override Span<float[]> Read(int startIndex, int count)
    {
      if (startIndex < 0) throw new ArgumentException();
      EnsureAllDataLoaded();
      count = Math.Min(_fileData.Length - startIndex, count);
      return new Span<float[]>(_fileData, startIndex, count);
    }

    protected override void ScanPayloadInternal()
    {
      if (PayloadFileNotFound)
        return;

      using (Stream stream = _context.OpenPayloadStream(_entity, false, false))
        _entity.PayloadMd5 = Md5Helper.GetMd5Hash(stream);

      _fileData = null;
      EnsureAllDataLoaded();
      SampleCount = _fileData.Length;

      // The shape is reset only when the feature count changed, keeping stored names otherwise.
      int features = _fileData.FirstOrDefault()?.Length ?? 0;
      if (_entity.Shape?.Flat != features)
        _entity.Shape = new Brirotra.Shape(features);

      Statistics ??= new RunningStatistics();
      Statistics.Reset();

      foreach (var sample in _fileData)
        Statistics.PushRange(sample);

      RaisePropertyChanged(nameof(Statistics));
      RaisePropertyChanged(nameof(Shape));
    }

    /// <summary>
    /// Writes the samples as a float32 array of shape (samples, features).
    /// </summary>
    public override void CreatePayload(IEnumerable<float[]> values, params object[] args)
    {
      List<float[]> dataArray = values.ToList();
      if (!dataArray.Any()) return;

      base.CreatePayload(dataArray);

      var features = dataArray[0].Length;
      var flat = new float[dataArray.Count * features];
      for (var i = 0; i < dataArray.Count; i++)
      {
        if (dataArray[i].Length != features) throw new InvalidDataException("The number of columns is not consistent.");
        dataArray[i].CopyTo(flat, i * features);
      }

      using var stream = _context.OpenPayloadStream(_entity, true, true);
      np.save(stream, np.array(flat).reshape(dataArray.Count, features));
    }

    protected override void OnSampleCountChanged()
    {
      base.OnSampleCountChanged();
      UpdateTrackInterval();
    }

    private void UpdateTrackInterval()
    {
      // A frequency of zero gives zero length instead of an infinite one.
      TrackInterval = new TimeInterval(Offset, TimeSpan.FromSeconds(Frequency == 0 ? 0 : SampleCount / Frequency));
    }

    /// <summary>
    /// Loads the array once; the axes after the first are flattened into one sample, and any
    /// numeric type is read as float32.
    /// </summary>
    private void EnsureAllDataLoaded()
    {
      if (_fileData is not null || PayloadFileNotFound)
        return;

      using Stream stream = _context.OpenPayloadStream(_entity, false, false);
      var array = np.load_npy(stream);
      if (array.ndim == 0) throw new InvalidDataException("The npy file holds no sample axis.");

      var samples = (int)array.shape[0];
      var values = array.astype(np.float32).ToArray<float>();
      var features = samples == 0 ? 0 : values.Length / samples;

      _fileData = new float[samples][];
      for (var i = 0; i < samples; i++)
        _fileData[i] = values[(i * features)..((i + 1) * features)];
    }
  }
}
