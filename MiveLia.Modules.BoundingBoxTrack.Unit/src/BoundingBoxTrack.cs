/*
 * Turns a binary stream of detector output into bounding-box labels on a timeline track.
 * InitializeAsync reads the tensor arguments, builds the repository, adds it to the timeline and
 * fixes the byte size of one package. After StartAsync starts the stream threads,
 * ProcessStreamData cuts each complete package into a time part and a data part. It hands both to
 * the repository, whose AddData picks the best class for each detection, filters it, and stores it
 * as a time-coded box spanning that package's time range.
 */
namespace MiveLia.Modules.BoundingBoxTrack.Unit;
using Brirotra;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using UnitNode = Drarelix.Viper.Model.Node.Unit;

internal class BoundingBoxTrack : StreamTrackHelperBase, IInterop
{
    private BoundingBoxTrackRepository _repository = null!;
    private ITensor _dataTensor = null!;
    private int _timeSize;
    private int _packageSize;

    public Task InitializeAsync(IInteropContext context)
    {
        // The data tensor is kept because its shape and byte size drive parsing of every package.
        _dataTensor = (ITensor) context.RawArgs["data"];

        var timeTensor = (ITensor?) context.RawArgs["time"];
        var unit = (UnitNode) context.Node;
        var containingUnit = context.Unit;
        var timeline = context.Timeline;
        var pipe = (Stream) context.RawArgs["pipe"];
        var scoreThreshold = (double) context.RawArgs["score_threshold"];

        // The user name is preferred, then the containing unit's display name, then the unit id.
        var trackName = unit.Info.UserName ?? containingUnit.Info.DisplayName ?? unit.UnitId.Id;

        // The repository is fixed to channel-major input with four box channels and no dropped
        // class; only the score threshold comes from the arguments.
        _repository = new BoundingBoxTrackRepository(_dataTensor.Shape, trackName, BoundingBoxAxisOrder.ConfidenceDetection, ConfidenceFormat.CenterXCenterYWidthHeightClassN, ignoreClass0: false, scoreThreshold: (float) scoreThreshold);

        // Adding the track goes through the dispatcher helper so the timeline is changed on its
        // dispatcher.
        DispatcherHelper.Invoke(() =>
        {
            timeline.AddNewTrack(_repository);
        });

        // Configure must run before StartAsync, which starts the threads that read this pipe.
        Configure(pipe);

        if (!timeline.MediaSupportsRecording)
        {
            // When no media exists we do not load any repository into the media view model and hence we do
            // not wish to refresh it while recording in order to save on performance. This can be removed if
            // the repository is added to the timeline when there is no media.
            UiUpdateFrequency = 1; // Refresh at the same rate as stream reading
        }

        // Time values are read as floats, so a time tensor of 2 elements adds 8 bytes; without one
        // the time part is empty.
        _timeSize = timeTensor is null ? 0 : timeTensor.Shape.Flat * sizeof(float);
        // For a float tensor of 84 × 8400 with one time value, a package is 84 × 8400 × 4 + 4 =
        // 2,822,404 bytes.
        _packageSize = _dataTensor.Shape.Flat * _dataTensor.Type.ByteSize() + _timeSize;

        return Task.CompletedTask;
    }

    protected override bool UiRefresh()
    {
        return _repository.UiRefresh();
    }

    protected override int ProcessStreamData(byte[] data, int count)
    {
        var start = 0;

        // Only whole packages are parsed: with count 10 and a package of 4 bytes, two are read and
        // 8 is returned, leaving 2 bytes unparsed here.
        while (count - start >= _packageSize)
        {
            var timeData = VectorBinaryConverter<float>.Cast(data.AsSpan(start, _timeSize)).ToArray();

            start += _timeSize;

            // Values are converted from the tensor's element type to float, saturating
            // out-of-range values.
            var dataData = VectorBinaryConverter<float>.ConvertSaturating(data.AsSpan(start, _dataTensor.ByteSize), _dataTensor).ToArray();

            start += _dataTensor.ByteSize;

            _repository.AddData(dataData, timeData);
        }

        return start;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        StartThreads(DispatcherHelper.Dispatcher, cancellationToken);

        return Task.CompletedTask;
    }
}

/// <summary>
/// Stores the boxes produced from each package as time-coded labels.
/// </summary>
internal class BoundingBoxTrackRepository(Shape shape, string trackName, BoundingBoxAxisOrder axisOrder, ConfidenceFormat confidenceFormat, bool ignoreClass0, float scoreThreshold) : VirtualRepositoryBase<TimeCoded<IBoundingBoxLabel>>(shape, trackName, 100)
{
    public override void AddData(float[] dataBuf, float[] timeBuf)
    {
        // Without a time input the buffer is empty and the packet's boxes are placed at time 0.
        var min = timeBuf.DefaultIfEmpty().Min();
        var max = timeBuf.DefaultIfEmpty().Max();

        if (min > max)
        {
            return;
        }

        // In ConfidenceDetection mode channels come from shape axis 1 and detections from axis 0,
        // and the reverse in the other mode.
        var labelAxis = axisOrder == BoundingBoxAxisOrder.ConfidenceDetection ? 1 : 0;
        var detectionAxis = axisOrder == BoundingBoxAxisOrder.DetectionConfidence ? 1 : 0;
        var detections = Shape[detectionAxis].Size;
        var indexNames = Shape[labelAxis].IndexNames;
        // The number of leading channels before the class scores: four box values, plus one object
        // score in the second format.
        var confidenceSize = confidenceFormat switch
        {
            ConfidenceFormat.CenterXCenterYWidthHeightClassN => 4,
            ConfidenceFormat.CenterXCenterYWidthHeightObjectScoreClassN => 5,
            _ => throw new ArgumentOutOfRangeException(nameof(confidenceFormat), confidenceFormat, null)
        };
        var channels = Shape[labelAxis].Size;
        var classes = channels - confidenceSize;

        for (var detection = 0; detection < detections; detection++)
        {
            float x;
            float y;
            float width;
            float height;
            float score;
            int bestLabel = 0;

            switch (axisOrder)
            {
                 case BoundingBoxAxisOrder.ConfidenceDetection:
                    // Channel c of detection d sits at c × detections + d, so each channel is a
                    // contiguous run.
                    x = dataBuf[detection];
                    y = dataBuf[detections + detection];
                    width = dataBuf[(2 * detections) + detection];
                    height = dataBuf[(3 * detections) + detection];

                    // The score starts at the first channel after the box; the loop below replaces
                    // it only with a strictly larger class value, so ties keep the lower label and
                    // label 0 wins if nothing beats the start.
                    score = dataBuf[confidenceSize * detections + detection];

                    for (var label = 0; label < classes; label++)
                    {
                        var confidenceN = dataBuf[(confidenceSize + label) * detections + detection];

                        if (confidenceN <= score)
                        {
                            continue;
                        }

                        score = confidenceN;
                        bestLabel = label;
                    }

                    break;

                case BoundingBoxAxisOrder.DetectionConfidence:
                    // Here the channels of one detection are contiguous: channel c of detection d
                    // is at d × channels + c.
                    x = dataBuf[detection * channels + 0];
                    y = dataBuf[detection * channels + 1];
                    width = dataBuf[detection * channels + 2];
                    height = dataBuf[detection * channels + 3];

                    score = dataBuf[confidenceSize + detection * channels];

                    for (var label = 0; label < classes; label++)
                    {
                        var confidenceN = dataBuf[confidenceSize + label + detection * channels];

                        if (confidenceN <= score)
                        {
                            continue;
                        }

                        score = confidenceN;
                        bestLabel = label;
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(axisOrder), axisOrder, null);
            }

            // Boxes with zero width or height are dropped before the class and score checks.
            if (width == 0 || height == 0)
            {
                continue;
            }

            if (ignoreClass0 && bestLabel == 0)
            {
                continue;
            }

            if (score < scoreThreshold)
            {
                continue;
            }

            // Index names cover every channel, so the class is offset past the box channels: label
            // 2 with four box channels reads name 6, else "Label 2".
            var labelIndex = bestLabel + confidenceSize;

            var labelName = $"Label {bestLabel}";

            if (indexNames != null && labelIndex < indexNames.Count)
            {
                labelName = indexNames[labelIndex];
            }

            var bb = new PredictionBoundingBox(labelName, score, x, y, width, height);
            // A time buffer of [1.5, 2.0] gives a box starting at 1.5 with length 0.5.
            var box = new TimeCoded<IBoundingBoxLabel>(min, max - min, bb);

            AddDataInternally(box);
        }
    }
}

/// <summary>
/// An immutable label built from one detection; its comment is always empty.
/// </summary>
internal class PredictionBoundingBox(string className, double confidence, double x, double y, double width, double height) : IBoundingBoxLabel
{
    public string Text { get; } = className;
    public string Comment => string.Empty;
    public double Confidence { get; } = confidence;
    public double X { get; } = x;
    public double Y { get; } = y;
    public double Width { get; } = width;
    public double Height { get; } = height;
}

public enum BoundingBoxAxisOrder
{
    /// <summary>
    /// Shape [channel, detection] with size [4 + class0 + class1 + class2, detection]. Example (100, 4200).
    /// </summary>
    ConfidenceDetection,
    /// <summary>
    /// Shape [detection, channel] with size [detection, 4 + class0 + class1 + class2]. Example (4200, 100).
    /// </summary>
    DetectionConfidence
}

/// <summary>
/// Tells AddData how many channels precede the class scores: 4, or 5 when an object score is
/// present.
/// </summary>
public enum ConfidenceFormat
{
    CenterXCenterYWidthHeightClassN,
    CenterXCenterYWidthHeightObjectScoreClassN
}
