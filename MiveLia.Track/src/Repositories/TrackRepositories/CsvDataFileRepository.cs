/*
 * Serves a time-coded CSV track in which each row holds a float vector with a begin time and, for
 * some layouts, a length. EnsureAllDataLoaded parses the whole file once into _fileData, and
 * reads, offset shifts and rewrites all work on that in-memory array. ScanPayloadInternal hashes
 * the payload, drops the cache and reparses with a shape reset. It then derives the sample count,
 * time span and statistics from the rows. WritePayload and CreatePayload build a header from the
 * timing columns plus the shape's feature names, then write through the context's payload stream.
 */
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;

namespace MiveLia.Track.Repositories.TrackRepositories
{
  public class CsvDataFileRepository : IndexedRepositoryBase<TimeCoded<float[]>>,
    ITimeCodedDataTrackRepository
  {
    /// <summary>
    /// Parsed rows, null until the first load. It is set back to null when parsing fails or a scan
    /// starts, so the next access reparses.
    /// </summary>
    private TimeCoded<float[]>[] _fileData;
    private readonly IDbContext _context;
    private readonly ITrackEntity _entity;

    public CsvDataFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
      _context = context;
      _entity = entity;
      TrackInterval = new TimeInterval(entity.Begin, entity.Length);
      SampleCount = entity.Count;
    }

    public override Span<TimeCoded<float[]>> Read(int startIndex, int count)
    {
      if (startIndex < 0) throw new ArgumentException();
      EnsureAllDataLoaded();
      // Count is cut to the rows left after startIndex: with 100 rows, Read(90, 20) returns 10.
      count = Math.Min(_fileData.Length - startIndex, count);
      return new Span<TimeCoded<float[]>>(_fileData, startIndex, count);
    }

    public Span<TimeCoded<float[]>> Read(TimeSpan start, TimeSpan end)
    {
      EnsureAllDataLoaded();
      // Only rows lying wholly inside the range match: with start 1 s and end 5 s, a row from 4.5
      // to 5.5 s is left out. The filtered rows are copied into a new array that becomes the span.
      return _fileData.Where(x => start.TotalSeconds <= x.Begin && end.TotalSeconds >= x.End).ToArray();
    }

    public void AdjustOffset(TimeSpan delta)
    {
      EnsureAllDataLoaded();
      // Each row is shifted by the same number of seconds, then the track interval is shifted too,
      // so rows and interval stay in step.
      for (var i = 0; i < (_fileData?.Length ?? 0); i++) _fileData[i] = _fileData[i].WithOffset(delta.TotalSeconds);
      TrackInterval = TrackInterval.WithOffset(delta);
    }

    public void WritePayload()
    {
      EnsureAllDataLoaded();
      var dataCsvHeaderLine = new List<string>();
      var formatOptions = new DataCsvFormatOptions();

      // Only the two timestamped layouts can be written here, and the header starts with their
      // timing columns.
      switch (TimeCodedType)
      {
        case TimeCodedType.TimestampBegin:
          dataCsvHeaderLine.Add("Time (seconds)");
          break;
        case TimeCodedType.TimestampBeginDuration:
          dataCsvHeaderLine.Add("Time (seconds)");
          dataCsvHeaderLine.Add("Length");
          formatOptions.HasDurationColumn = true;
          break;
        case TimeCodedType.FixedFrequency:
        case TimeCodedType.OnlyOffset:
          throw new NotImplementedException();
        default:
          throw new ArgumentOutOfRangeException();
      }

      dataCsvHeaderLine.AddRange(Shape.SelectMany(x => x.IndexNames));
      CsvDataFile.Write(_context.OpenPayloadStream(_entity, true, true), _fileData, formatOptions, dataCsvHeaderLine.ToArray());
    }

    private void EnsureAllDataLoaded(bool resetShape = false)
    {
      // Loading happens once; later calls return at once until the cache is cleared.
      if (_fileData is not null || PayloadFileNotFound)
        return;

      using Stream stream = _context.OpenPayloadStream(_entity, false, false);
      // A duration column is expected only for TimestampBeginDuration, and a time column for every
      // layout except FixedFrequency.
      var formatOptions = new DataCsvFormatOptions
      {
        HasDurationColumn = _entity.TimeCoded is TimeCodedType.TimestampBeginDuration,
        HasTimeColumn = _entity.TimeCoded is not TimeCodedType.FixedFrequency
      };

      _fileData = CsvDataFile.Read(stream, formatOptions, out string[] labels).ToArray();
      // The cache is cleared before throwing, so a bad file is not kept as loaded.
      if (labels is null) { _fileData = null; throw new Exception("The csv file has no header."); }
      if (labels.FirstOrDefault()?.Replace("#", "").Trim() == "Time (seconds)" && _entity.TimeCoded == TimeCodedType.FixedFrequency)
      {
        _fileData = null;
        throw new Exception("Fixed Frequency data files cannot contain timestamps.");
      }

      if (resetShape)
      {
        // Timing columns are dropped from the labels: a TimestampBeginDuration header of Time
        // (seconds), Length, x, y leaves x and y, two features, and the shape is replaced only if
        // that count differs.
        string[] featureLabels = _entity.TimeCoded switch
        {
          TimeCodedType.FixedFrequency => labels.ToArray(),
          TimeCodedType.TimestampBegin => labels.Skip(1).ToArray(),
          TimeCodedType.TimestampBeginDuration => labels.Skip(2).ToArray(),
          _ => throw new NotSupportedException()
        };

        // Reset only if we have to
        if (_entity.Shape.Flat != featureLabels.Length)
          _entity.Shape = Shape.FromTuple((featureLabels.Length, _entity.Shape?.FirstOrDefault()?.Name ?? string.Empty, featureLabels));
      }
    }

    protected override void ScanPayloadInternal()
    {
      if (PayloadFileNotFound)
        return;

      using (Stream stream = _context.OpenPayloadStream(_entity, false, false))
        _entity.PayloadMd5 = Md5Helper.GetMd5Hash(stream);

      _fileData = null;
      EnsureAllDataLoaded(true);
      SampleCount = _fileData?.Length ?? 0;
      // DefaultIfEmpty makes an empty file give an interval from 0 to 0 instead of failing in Min
      // or Max.
      TrackInterval = TimeInterval.BeginEnd(
        _fileData.Select(x => x.Begin).DefaultIfEmpty().Min(x => x),
        _fileData.Select(x => x.End).DefaultIfEmpty().Max(x => x)
      );

      // Statistics are rebuilt from scratch over every value of every row.
      Statistics ??= new RunningStatistics();
      Statistics.Reset();

      foreach (var sample in _fileData)
        Statistics?.PushRange(sample.Value);

      RaisePropertyChanged(nameof(Statistics));
      RaisePropertyChanged(nameof(Shape));
    }

    public override void CreatePayload(IEnumerable<TimeCoded<float[]>> values, params object[] args)
    {
      if (!values.Any()) return;
      base.CreatePayload(values);

      var dataCsvHeaderLine = new List<string>();
      var formatOptions = new DataCsvFormatOptions();

      switch (TimeCodedType)
      {
        case TimeCodedType.TimestampBegin:
          dataCsvHeaderLine.Add("Time (seconds)");
          break;
        case TimeCodedType.TimestampBeginDuration:
          dataCsvHeaderLine.Add("Time (seconds)");
          dataCsvHeaderLine.Add("Length");
          formatOptions.HasDurationColumn = true;
          break;
        // Unlike WritePayload, this method accepts FixedFrequency and writes it with no time or
        // duration column.
        case TimeCodedType.FixedFrequency:
          formatOptions.HasDurationColumn = false;
          formatOptions.HasTimeColumn = false;
          break;
        case TimeCodedType.OnlyOffset:
          throw new NotImplementedException();
        default:
          throw new ArgumentOutOfRangeException();
      }
      IEnumerable<string> featureLabels = GetFeatureLabelsFromShape(Shape);
      dataCsvHeaderLine.AddRange(featureLabels);
      CsvDataFile.Write(_context.OpenPayloadStream(_entity, true, true), values, formatOptions, dataCsvHeaderLine.ToArray());
    }
  }
}
