/*
 * Keeps a label track in CSV form, where each label's text, confidence and comment become one
 * time-coded sample. The file is read into _labels once, on demand. Replacing all labels writes
 * the file back, and UpdateMeta then rebuilds the interval, count, per-text histogram and shape
 * from the array. Scanning hashes the file, clears the cache and runs the same reload and rebuild.
 */
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;

namespace MiveLia.Track.Repositories.TrackRepositories
{
  public class CsvLabelFileRepository : IndexedRepositoryBase<TimeCoded<ILabelPrimitive>>,
    ILabelTrackRepository
  {
    private TimeCoded<ILabelPrimitive>[] _labels;
    private readonly ITrackEntity _entity;
    private readonly IDbContext _context;

    public IDictionary<string, LabelStats> LabelsHistogram => _entity.LabelsHistogram;

    public override string FileName
    {
      get => base.FileName;
      set
      {
        // Clearing the cache makes the next read load from the new file.
        _labels = null;
        base.FileName = value;
      }
    }
    public CsvLabelFileRepository(ITrackEntity entity, IDbContext context) : base(entity, context)
    {
      _context = context;
      _entity = entity;
      TrackName = entity.Name;
      SampleCount = entity.Count;

      if (entity.Offset != TimeSpan.Zero)
      {
        // This is NOT supported. Do NOT remove this exception!
        throw new FormatException("This repository do not support sessions with Offset");
      }
    }

    /// <summary>
    /// The two Convert overloads map between ILabel and the sample type, using the label start as
    /// begin and keeping duration, text, confidence and comment.
    /// </summary>
    static TimeCoded<ILabelPrimitive> Convert(ILabel x) =>
      new(x.Start, x.Duration, new LabelModel(x.Text, x.Start, x.Duration, x.Confidence, x.Comment));

    static ILabel Convert(TimeCoded<ILabelPrimitive> x) =>
      new LabelModel(x.Value.Text, x.Begin, x.Duration, x.Value.Confidence, x.Value.Comment);

    public override Span<TimeCoded<ILabelPrimitive>> Read(int startIndex, int count)
    {

      if (startIndex < 0 || count < 0) throw new ArgumentOutOfRangeException();
      // Bounds come from SampleCount, not the loaded array. With 10 samples, Read(12, 5) moves to
      // start 9 and gives 1 label; with 0 samples the start falls to 0 and the result is empty.
      if (startIndex >= SampleCount) startIndex = SampleCount - 1;
      if (startIndex < 0) startIndex = 0;
      if (count > SampleCount - startIndex) count = SampleCount - startIndex;
      if (count <= 0) return Span<TimeCoded<ILabelPrimitive>>.Empty;

      EnsureAllDataLoaded();

      return new Span<TimeCoded<ILabelPrimitive>>(_labels, startIndex, count);
    }

    private void EnsureAllDataLoaded()
    {
      // Nothing is loaded for a DummySessionContext, a missing file or a null stream, so _labels
      // stays null.
      if (_labels is null && !PayloadFileNotFound && _context is not DummySessionContext)
      {
        using var stream = _context.OpenPayloadStream(_entity, false, false);
        if (stream is null) return;
        var labels = CsvLabelFile.Read(stream, _entity.Offset.TotalSeconds);

        _labels = labels.Select(Convert).ToArray();
      }
    }

    public override void ReplaceAll(IEnumerable<TimeCoded<ILabelPrimitive>> values)
    {
      _labels = values.ToArray();
      // The cache is replaced before writing, and UpdateMeta then derives its values from it.
      CsvLabelFile.Write(_context.OpenPayloadStream(_entity, true, true), _labels.Select(Convert));
      UpdateMeta();
    }

    private void UpdateMeta()
    {
      // An empty or unloaded set gives an interval from 0 to 0.
      TrackInterval = TimeInterval.BeginEnd(
        _labels?.Select(x => x.Begin).DefaultIfEmpty().Min(x => x) ?? 0,
        _labels?.Select(x => x.End).DefaultIfEmpty().Max(x => x) ?? 0
      );

      Statistics?.Reset();

      // We should never have entity offset when reading labels, the offset was applied on creation
      _entity.Offset = TimeSpan.Zero;

      SampleCount = _labels?.Length ?? 0;

      if (LabelsHistogram is null) _entity.LabelsHistogram = new Dictionary<string, LabelStats>();

      LabelsHistogram.Clear();

      if (_labels is null || !_labels.Any())
      {
        _entity.Shape = Shape.FromTuple((0, (Shape?.FirstOrDefault()?.Name) ?? "Labels", Enumerable.Empty<string>()));
        return;
      }

      foreach (var x in _labels)
      {
        if (!LabelsHistogram.TryGetValue(x.Value.Text, out var stat))
        {
          stat = new LabelStats();
          LabelsHistogram.Add(x.Value.Text, stat);
        }

        // Totals are kept per text: a for 1 s, a for 2 s and b for 0.5 s give a with 3 s and count
        // 2, and b with 0.5 s and count 1. The resulting shape has 2 entries keyed a and b.
        stat.Length += TimeSpan.FromSeconds(x.Duration);
        stat.Count++;
      }

      _entity.Shape = Shape.FromTuple((LabelsHistogram.Keys.Count, (Shape?.FirstOrDefault()?.Name) ?? "Labels", LabelsHistogram.Keys));
    }

    public override RepositoryMode Mode => RepositoryMode.Writable;

    protected override void ScanPayloadInternal()
    {
      if (!PayloadFileNotFound)
      {
        using (Stream stream = _context.OpenPayloadStream(_entity, false, false))
          if (stream is not null) _entity.PayloadMd5 = Md5Helper.GetMd5Hash(stream);
      }

      _labels = null;
      // UpdateMeta runs even when the file is missing, which resets the metadata to an empty
      // track.
      EnsureAllDataLoaded();

      UpdateMeta();
    }

    public override void CreatePayload(IEnumerable<TimeCoded<ILabelPrimitive>> values, params object[] args)
    {
      base.CreatePayload(values);
      // This method does not touch _labels.
      CsvLabelFile.Write(_context.OpenPayloadStream(_entity, true, true), values.Select(Convert));
    }
  }
}
