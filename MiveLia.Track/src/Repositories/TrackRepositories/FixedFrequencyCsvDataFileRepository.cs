/*
 * Serves a fixed-rate CSV track whose rows hold only feature values; sample times follow from
 * Offset and Frequency, both kept in the entity. The file is parsed once into _fileData, and reads
 * slice that array. Changing Offset, Frequency or the sample count recomputes TrackInterval
 * through UpdateTrackInterval. ScanPayloadInternal hashes the payload, reparses with a shape reset
 * and rebuilds statistics.
 */
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;

namespace MiveLia.Track.Repositories.TrackRepositories
{
  public class FixedFrequencyCsvDataFileRepository : IndexedRepositoryBase<float[]>,
    IFrequencyDataTrackRepository
  {
    private float[][] _fileData;
    private readonly IDbContext _context;
    private readonly ITrackEntity _entity;

    /// <summary>
    /// A new value is written to the entity, the interval is recomputed and a change is raised; an
    /// equal value does nothing.
    /// </summary>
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

    public FixedFrequencyCsvDataFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
      _context = context;
      _entity = entity;
      Offset = entity.Offset;
      Frequency = entity.Frequency;
      SampleCount = entity.Count;
    }

    protected override void ScanPayloadInternal()
    {
      if (PayloadFileNotFound)
        return;

      using (Stream stream = _context.OpenPayloadStream(_entity, false, false))
        _entity.PayloadMd5 = Md5Helper.GetMd5Hash(stream);

      _fileData = null;
      EnsureAllDataLoaded(true);
      // No interval is computed from rows here, since time comes from Offset and Frequency.
      SampleCount = _fileData?.Length ?? 0;

      Statistics ??= new RunningStatistics();
      Statistics.Reset();

      foreach (var sample in _fileData)
        Statistics?.PushRange(sample);

      RaisePropertyChanged(nameof(Statistics));
      RaisePropertyChanged(nameof(Shape));
    }

    public override Span<float[]> Read(int startIndex, int count)
    {
      if (startIndex < 0) throw new ArgumentException();
      EnsureAllDataLoaded();
      // Count is cut to the samples left: with 100 samples, Read(90, 20) returns 10.
      count = Math.Min(_fileData.Length - startIndex, count);
      return new Span<float[]>(_fileData, startIndex, count);
    }

    public void WritePayload()
    {
      var dataCsvHeaderLine = new List<string>();
      var formatOptions = new DataCsvFormatOptions();
      // The header holds only the shape's feature names, and the rows written are those in
      // _fileData.
      dataCsvHeaderLine.AddRange(Shape.SelectMany(x => x.IndexNames));
      CsvDataFile.Write(_context.OpenPayloadStream(_entity, true, true), _fileData, formatOptions, dataCsvHeaderLine.ToArray());
    }

    public override void CreatePayload(IEnumerable<float[]> values, params object[] args)
    {
      List<float[]> dataArray = values.ToList();
      // An empty sequence writes no file and skips the base call.
      if (!dataArray.Any()) return;

      base.CreatePayload(dataArray);

      var dataCsvHeaderLine = new List<string>();
      var formatOptions = new DataCsvFormatOptions();
      formatOptions.HasDurationColumn = false;
      formatOptions.HasTimeColumn = false;
      IEnumerable<string> featureLabels = GetFeatureLabelsFromShape(Shape);
      dataCsvHeaderLine.AddRange(featureLabels);
      // No time column is written: times follow from Offset and Frequency, and EnsureAllDataLoaded
      // refuses files with one.
      CsvDataFile.Write(_context.OpenPayloadStream(_entity, true, true), dataArray, formatOptions, dataCsvHeaderLine.ToArray());
    }

    protected override void OnSampleCountChanged()
    {
      base.OnSampleCountChanged();
      UpdateTrackInterval();
    }

    private void UpdateTrackInterval()
    {
      // Length is samples over rate: 1000 samples at 50 Hz with a 2 s offset give an interval
      // starting at 2 s and lasting 20 s. A frequency of 0 gives length 0.
      TrackInterval = new TimeInterval(Offset, TimeSpan.FromSeconds(Frequency == 0 ? 0 : SampleCount / Frequency));
    }

    private void EnsureAllDataLoaded(bool resetShape = false)
    {
      if (_fileData is not null || PayloadFileNotFound)
        return;

      using (Stream stream = _context.OpenPayloadStream(_entity, false, false))
      {
        // No time or duration columns are expected, so every column is a feature.
        var formatOptions = new DataCsvFormatOptions
        {
          HasDurationColumn = false,
          HasTimeColumn = false
        };

        _fileData = CsvDataFile.ReadFixedFrequency(stream, formatOptions, out string[] labels).ToArray();
        // The count is set from the rows before the header checks, so it reflects the file even
        // when a check throws.
        SampleCount = _fileData.Length;

        if (labels is null) { _fileData = null; throw new Exception("The csv file has no header."); }
        // A first header label of Time (seconds), with any # removed, marks a timestamped file and
        // is refused for a FixedFrequency entity.
        if (labels.FirstOrDefault()?.Replace("#", "").Trim() == "Time (seconds)" && _entity.TimeCoded == TimeCodedType.FixedFrequency)
        {
          _fileData = null;
          throw new Exception("Fixed Frequency data files cannot contain timestamps.");
        }

        if (resetShape)
        {
          // Here the shape is always replaced, using every header label as a feature, whatever the
          // current feature count.
          string[] featureLabels = labels.ToArray();
          _entity.Shape = Shape.FromTuple((featureLabels.Length, _entity.Shape?.FirstOrDefault()?.Name ?? string.Empty, featureLabels));
        }
      }
    }
  }
}
