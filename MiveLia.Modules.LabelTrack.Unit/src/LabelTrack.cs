/*
 * Reads a data tensor, an optional time tensor, a pipe stream and two thresholds from the interop
 * arguments, then creates a label repository and registers it as a new timeline track. It
 * configures the stream helper with the pipe and works out the byte size of one package.
 * StartAsync then starts the helper's threads. Incoming bytes are split into packages of time
 * floats followed by class scores, and each package is passed to the repository. UI refreshes are
 * handed to the repository as well.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;

using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace MiveLia.Modules.LabelTrack.Unit;

internal class LabelTrack : StreamTrackHelperBase, IInterop
{
  private ViperLabelTrackRepository _repository;
  private ITensor _dataTensor;
  private int _timeSize;
  private int _packageSize;

  public LabelTrack()
  {
    // Default refresh frequency, lowered to 1 in InitializeAsync when the timeline media cannot
    // record.
    this.UiUpdateFrequency = 10;
  }

  public Task InitializeAsync(IInteropContext context)
  {
    _dataTensor = (ITensor)context.RawArgs["data"];
    var timeData = (ITensor)context.RawArgs["time"];
    var labelUnit = (Node.Unit)context.Node;
    var unit = context.Unit;
    var timeline = context.Timeline;
    if (timeline is null)
      throw new InvalidOperationException("Cannot initialize labeltrack without active timeline");
    var pipe = (Stream)context.RawArgs["pipe"];
    // The track name is the unit's user name if set, then the unit's display name, then the unit
    // id.
    var name = labelUnit.Info.UserName ?? unit.Info.DisplayName ?? labelUnit.UnitId.Id;
    _repository = new ViperLabelTrackRepository(_dataTensor.Shape, name);
    _repository.ThresholdEnter = Convert.ToSingle(context.RawArgs["threshold_enter"]);
    _repository.ThresholdExit = Convert.ToSingle(context.RawArgs["threshold_exit"]);
    AddEmptyIndexNamesIfMissing(_dataTensor.Shape);
    // The track is added through DispatcherHelper rather than on the calling thread.
    DispatcherHelper.Invoke(() => timeline.AddNewTrack(_repository));
    Configure(pipe);
    if (!timeline.MediaSupportsRecording)
      UiUpdateFrequency = 1;
    // With no time tensor, each package carries no time values.
    _timeSize = (timeData is not null) ? timeData.Shape.Flat : 0;
    _packageSize = (_dataTensor.Shape.Flat * ValueTypeExtension.ByteSize(_dataTensor.Type))
                   + _timeSize * sizeof(float);
    return Task.CompletedTask;
  }

  protected override bool UiRefresh() => _repository.UiRefresh();

  protected override int ProcessStreamData(byte[] data, int count)
  {
    int parsedPackages = 0;

    // Only whole packages are parsed, and the return value is the number of bytes consumed. For
    // example, with 20-byte packages and a count of 45, two packages are read and 40 is returned.
    while (count - parsedPackages >= _packageSize)
    {
      int dataSlice = _timeSize * sizeof(float);
      // The time values come first in each package, as raw floats.
      float[] timeData = VectorBinaryConverter<float>.Cast(data.AsSpan(parsedPackages, dataSlice)).ToArray();
      parsedPackages += dataSlice;
      // The class scores follow the time values and are converted to floats from the tensor's own
      // value type.
      float[] classData = VectorBinaryConverter<float>
                          .ConvertSaturating(data.AsSpan(parsedPackages, _dataTensor.ByteSize), _dataTensor).ToArray();
      parsedPackages += _dataTensor.ByteSize;
      _repository.AddData(classData, timeData);
    }

    return parsedPackages;
  }

  public Task StartAsync(CancellationToken cancellationToken)
  {
    StartThreads(DispatcherHelper.Dispatcher, cancellationToken);
    return Task.CompletedTask;
  }

  /// <summary>
  ///   Adds empty indexnames to the shape of the data if they are missing, so we can use the indexnames to identify
  ///   the label.
  /// </summary>
  private static void AddEmptyIndexNamesIfMissing(Brirotra.Shape shape)
  {
    for (int i = 0; i < shape.Count; i++)
    {
      if (shape[i].IndexNames is null)
      {
        // A dimension of size 3 with no names gets "Label0", "Label1" and "Label2".
        var indexNames = new string[(int)shape[i]];
        for (int j = 0; j < indexNames.Length; j++)
          indexNames[j] = $"Label{j}";

        shape[i] = shape[i] with { IndexNames = indexNames.ToImmutableList() };
      }
    }
  }
}
