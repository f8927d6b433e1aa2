/*
 * Turns a stream of class-score vectors into time-coded labels. Each sample can start a label,
 * extend the current one, or close it, depending on the winning index and two thresholds. Index 0
 * counts as unlabeled. Changes to the span of existing labels are queued during AddData and
 * applied in UiRefresh, which raises LabelUpdated with the label's position in creation order.
 * PublishData widens the track interval to cover the samples it publishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using MiveLia.Track.Repositories;

using Brirotra;

namespace MiveLia.Modules.LabelTrack.Unit;

internal class ViperLabelTrackRepository : VirtualRepositoryBase<TimeCoded<ILabelPrimitive>>, IVirtualLabelRepository
{
  /// <summary>
  /// A pending new begin and end for a label, queued by AddData and applied by UiRefresh.
  /// </summary>
  private struct LabelUpdate
  {
    public float NewBegin { get; }
    public float NewEnd { get; }

    public LabelUpdate(float newBegin, float newEnd)
    {
      NewBegin = newBegin;
      NewEnd = newEnd;
    }
  }

  /// <summary>
  /// The label that the next sample may extend. It is set only together with _lastNonUnlabeled, so
  /// whenever it is non-null the two refer to the same label.
  /// </summary>
  private VirtualLabel _previousLabel;
  /// <summary>
  /// The most recently created label. Once set, it is never cleared.
  /// </summary>
  private VirtualLabel _lastNonUnlabeled;
  private float? _firstDataStart;

  /// <summary>
  /// Filled by AddData and drained by UiRefresh.
  /// </summary>
  private readonly ConcurrentQueue<KeyValuePair<VirtualLabel, LabelUpdate>> _labelUpdates = new();
  /// <summary>
  /// Labels in creation order. A label's index here is the index reported in LabelUpdated.
  /// </summary>
  private readonly List<VirtualLabel> _labels = new();

  public float ThresholdEnter { get; set; }
  public float ThresholdExit { get; set; }
  public override string PayloadStreamFormat => "labelcsv";

  public ViperLabelTrackRepository(Shape shape, string trackName)
    : base(shape, trackName, 100)
  {
    // These defaults are overwritten by LabelTrack from the interop arguments.
    ThresholdEnter = 0.5f;
    ThresholdExit = 0.01f;
  }

  public override void AddData(float[] dataBuf, float[] timeBuf)
  {
    // The sample's time span runs from the smallest to the largest time value.
    float eventBegin = timeBuf.Min();
    _firstDataStart ??= eventBegin;
    float eventEnd = timeBuf.Max();
    if (eventBegin > eventEnd)
      return;

    int maxIndex = Argmax(dataBuf);
    float maxValue = dataBuf[maxIndex];

    // Ignore unlabeled data.
    if (maxIndex == 0)
    {
      _previousLabel = null;
      return;
    }

    // Fuse with the previous label if the index matches and the value is above the exit threshold.
    if (_previousLabel is not null
        && _previousLabel.Text == (Shape[0].IndexNames?.ElementAtOrDefault(maxIndex) ?? maxIndex.ToString()))
    {
      if (maxValue < ThresholdExit)
      {
        _previousLabel = null;
        return;
      }

      // The label's end is set right away, and the same span is also queued so UiRefresh can raise
      // LabelUpdated for it.
      var update = new LabelUpdate((float)_lastNonUnlabeled.Start, eventEnd);
      _labelUpdates.Enqueue(new(_lastNonUnlabeled, update));
      _lastNonUnlabeled.End = eventEnd;
      return;
    }

    // Begin a label if the value is above the enter threshold.
    if (maxValue > ThresholdEnter)
    {
      string text = Shape[0].IndexNames?.ElementAtOrDefault(maxIndex) ?? maxIndex.ToString();
      var label = new VirtualLabel(text, eventBegin, eventEnd, maxValue, null);
      double? lastNonUnlabeledEnd = _lastNonUnlabeled?.End;
      // When the new label starts before the previous label ends, the overlap is split in half.
      // For example, with the previous end at 10.0 and a new start of 9.0, the half is 0.5, so the
      // previous label ends at 9.5 and the new label starts at 9.501.
      if (_lastNonUnlabeled is not null && lastNonUnlabeledEnd is not null &&
          label.Start < lastNonUnlabeledEnd && lastNonUnlabeledEnd is {} end)
      {
        // We need to make sure they don't end up on top of each other, and in such we assume it's a bad measurement.

        double timeIntoLabel = (end - label.Start) / 2;
        double shortenedLastNonUnlabeledEnd = end - timeIntoLabel;
        var update = new LabelUpdate((float)_lastNonUnlabeled.Start, (float)shortenedLastNonUnlabeledEnd);
        _labelUpdates.Enqueue(new (_lastNonUnlabeled, update));
        label.Start += timeIntoLabel + 0.001;
        // The Start setter does not update Duration, so Duration is reduced by the same amount
        // here to keep End unchanged.
        label.Duration -= timeIntoLabel + 0.001;
      }
      var timeCoded = new TimeCoded<ILabelPrimitive>(label.Start, label.Duration, label);
      AddDataInternally(timeCoded);
      _labels.Add(label);
      _lastNonUnlabeled = label;
      _previousLabel = label;
      return;
    }

    // Otherwise, end a potential earlier label.
    if (_previousLabel is not null)
    {
      int? previousIndex = Shape[0].IndexNames?.IndexOf(_previousLabel.Text);
      if (previousIndex is {} indexV && indexV >= 0)
      {
        if (dataBuf[indexV] < ThresholdExit)
        {
          _previousLabel = null;
          return;
        }

        var update = new LabelUpdate((float)_lastNonUnlabeled.Start, eventEnd);
        _labelUpdates.Enqueue(new(_lastNonUnlabeled, update));
        _lastNonUnlabeled.End = eventEnd;
      }
    }
  }

  public override bool UiRefresh()
  {
    bool refreshed = base.UiRefresh();
    foreach (var update in GetUpdates())
    {
      // End is set before Start, so the End setter recomputes Duration from the start held at that
      // moment.
      update.Key.End = update.Value.NewEnd;
      update.Key.Start = update.Value.NewBegin;
      LabelUpdated?.Invoke(this, new VirtualLabelUpdatedEventArgs(_labels.IndexOf(update.Key), update.Value.NewBegin, update.Value.NewEnd));
    }

    return refreshed;
  }

  private IEnumerable<KeyValuePair<VirtualLabel, LabelUpdate>> GetUpdates()
  {
    // Dequeues lazily, so updates enqueued while the loop runs are also returned.
    while (_labelUpdates.TryDequeue(out var update))
      yield return update;
  }

  /// <summary>
  /// The first maximum wins on ties. An empty array throws IndexOutOfRangeException.
  /// </summary>
  private static int Argmax(float[] values)
  {
    float maxVal = values[0];
    int argMax = 0;
    for (int i = 1; i < values.Length; i++)
    {
      float val = values[i];
      if (val > maxVal)
      {
        argMax = i;
        maxVal = val;
      }
    }

    return argMax;
  }

  protected override void PublishData(Span<TimeCoded<ILabelPrimitive>> samples)
  {
    base.PublishData(samples);
    // The interval is extended from the first sample's begin to the last sample's end.
    TrackInterval = TrackInterval.Union(TimeInterval.BeginEnd(
      samples[0].Begin,
      samples[^1].End));
  }

  public event EventHandler<VirtualLabelUpdatedEventArgs> LabelUpdated;
}
