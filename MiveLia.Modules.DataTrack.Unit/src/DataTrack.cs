/*
 * Turns a byte stream from a pipe into a timeline track. The stream is cut into fixed-size
 * packages, each holding float time values followed by the data values. Each package goes into a
 * repository, which is added to the timeline. The tensor's TimeCoded flag picks the repository.
 * The frequency repository stores plain samples and takes its interval from the sample count and
 * frequency. The time-coded repository stamps each sample with a begin time and duration.
 * InitializeAsync must run before StartAsync and ProcessStreamData, since it sets the repository
 * and package sizes they use.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brirotra;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Context;
using MiveLia.Track.Repositories;
using MiveLia.Wpf.Utils;
using Drarelix.Viper;
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Shape = Brirotra.Shape;

namespace MiveLia.Modules.DataTrack.Unit;

class DataTrack : StreamTrackHelperBase, IInterop 
{
    IVirtualRepository _repository;
    ITensor _dataTensor;
    public Task InitializeAsync(IInteropContext context)
    {
        _dataTensor = (ITensor)context.RawArgs["data"];
        var timeTensor =  (ITensor)context.RawArgs["time"];
        var studioNode = (Drarelix.Viper.Model.Node.Unit)context.Node;
        var unitInfo = context.Unit;
        var timeline = context.Timeline;
        var pipe = (Stream)(context.RawArgs["pipe"]);
        // The track name falls back from the node's user name to the unit's display name and then
        // to the unit id.
        _repository = CreateTrackRepository(studioNode.Info.UserName ?? unitInfo.Info.DisplayName ?? studioNode.UnitId.Id, _dataTensor.Shape, _dataTensor.Frequency, _dataTensor.Attributes.HasFlag(TensorAttributes.TimeCoded), GetConversionScale(_dataTensor.Type));
        DispatcherHelper.Invoke(() => timeline.AddNewTrack(_repository));
        Configure(pipe);
        if (!timeline.MediaSupportsRecording)
            UiUpdateFrequency = 1;
        // With no time tensor, packages carry no time values and _timeSize is 0.
        _timeSize = timeTensor != null ? timeTensor.Shape.Flat : 0;
        // Time values take 4 bytes each. For example, 8 data values with a ByteSize() of 2 and 2
        // time values give 8*2 + 2*4 = 24 bytes.
        _packageSize = _dataTensor.Shape.Flat * _dataTensor.Type.ByteSize() + _timeSize * 4;
        return Task.CompletedTask;
    }
    
    static double GetConversionScale(ImValueType type)
    {
        // Types not listed keep a scale of 1.0.
        return type switch
        {
            ImValueType.Int16 => 7.8125e-3,
            ImValueType.Int32 => 3.0517578125e-5,
            ImValueType.Float32 => 4.656612873077393E-10,
            _ => 1.0,
        };
    }

    protected override bool UiRefresh() =>  _repository.UiRefresh();

    int _timeSize;
    int _packageSize;
    protected override int ProcessStreamData(byte[] data, int count)
    {
        int index = 0;
        // Only whole packages are consumed. With count 60 and a 24-byte package, two packages are
        // read and 48 is returned, leaving 12 bytes unconsumed.
        while (count - index >= _packageSize)
        {
            var size = _timeSize * 4;
            // Time floats come first in each package and are reinterpreted as-is. The data that
            // follows is converted to floats according to the tensor type.
            var timeBuf = VectorBinaryConverter<float>.Cast(data.AsSpan(index,size) ).ToArray();
            index += size;
            var dataBuf = VectorBinaryConverter<float>.ConvertSaturating(data.AsSpan(index,_dataTensor.ByteSize), _dataTensor).ToArray();
            index += _dataTensor.ByteSize;
            _repository.AddData(dataBuf, timeBuf);
        }
        return index;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        StartThreads(DispatcherHelper.Dispatcher, cancellationToken);
        return Task.CompletedTask;
    }
    
    static IVirtualRepository CreateTrackRepository(string name, Shape shape, double frequency, bool irregularTimestamps, double conversionScale)
    {
        IVirtualRepository repository;
        if (irregularTimestamps)
            repository = new ViperTimeCodedDataRepository(name, shape, conversionScale);
        else
            repository = new ViperFrequencyDataRepository(name, shape, frequency, conversionScale);
        // Dimensions without index names get a list of null names whose length is that dimension's
        // size.
        for (var i = 0; i < shape.Count; i++)
        {
            if (shape[i].IndexNames is not null)
                continue;
            shape[i] = shape[i] with { IndexNames = ImmutableList.ToImmutableList(new string[shape[i]]) }; // When not defined default index names
        }
        return repository;
    }
}

public class ViperFrequencyDataRepository : VirtualRepositoryBase<float[]>, IFrequencyDataTrackRepository
{
    TimeSpan _offset;
    double _frequency;

    public ViperFrequencyDataRepository(string trackName, Shape shape, double frequency, double conversionScale) : base(shape, trackName, 1000)
    {
        Frequency = frequency;
        TimeCodedType = TimeCodedType.FixedFrequency;
        ConversionScale = conversionScale;
    }

    protected override void PublishData(Span<float[]> samples)
    {
        // The end time is measured before and after the base publishes. The gap is added to the
        // interval, so at 100 Hz going from 200 to 250 samples adds 2.0 to 2.5 s.
        var endTime = SampleCount / _frequency;
        base.PublishData(samples);
        var newEndTime = SampleCount / _frequency;
        TrackInterval = TrackInterval.Union(TimeInterval.BeginEnd(endTime, newEndTime));
        // The offset detected from the first timed package is applied on the next publish.
        if (_detectedOffset != null && Offset != _detectedOffset.Value) 
            Offset = _detectedOffset.Value;
    }

    TimeSpan? _detectedOffset;
    public override void AddData(float[] dataBuf, float[]? timeBuf)
    {
        AddDataInternally(dataBuf);
        // Only the first package with time values sets the offset, at the midpoint of its times:
        // 3.0 and 3.2 give 3.1 s.
        if (timeBuf is { Length: > 0 } && _detectedOffset == null)
            _detectedOffset = TimeSpan.FromSeconds((timeBuf.Max() + timeBuf.Min()) / 2); // Assume single TimeCode per package
    }

    /// <summary>
    /// The interval starts at Offset and lasts SampleCount/Frequency seconds, or zero when the
    /// frequency is 0 or NaN.
    /// </summary>
    void UpdateTrackInterval() => TrackInterval = new TimeInterval(Offset, TimeSpan.FromSeconds(Frequency == 0 || double.IsNaN(Frequency)  ? 0 : SampleCount / Frequency)); 
    public TimeSpan Offset
    {
        get => _offset;
        set
        {
            // Equal values return early, so the interval is not recomputed and no change is
            // raised.
            if (_offset == value)
                return;
            _offset = value;
            UpdateTrackInterval();
            RaisePropertyChanged();
        }
    }

    public double Frequency
    {
        get => _frequency;
        set
        {
            if (_frequency == value)
                return;
            _frequency = value;
            UpdateTrackInterval();
            RaisePropertyChanged();
        }
    }
    
    public double ConversionScale { get; }
}

public class ViperTimeCodedDataRepository : VirtualRepositoryBase<TimeCoded<float[]>>, ITimeCodedDataTrackRepository
{
    public ViperTimeCodedDataRepository(string trackName, Shape shape, double conversionScale) : base(shape, trackName, 1000)
    {
        TimeCodedType = TimeCodedType.TimestampBegin;
        ConversionScale = conversionScale;
    }

    protected override void PublishData(Span<TimeCoded<float[]>> samples)
    {
        base.PublishData(samples);
        // The interval grows to cover the first sample's Begin through the last sample's End, so a
        // batch must hold at least one sample.
        TrackInterval = TrackInterval.Union(TimeInterval.BeginEnd(samples[0].Begin, samples[^1].End));
    }

    public override void AddData(float[] dataBuf, float[]? timeBuf)
    {
        // The first time value is the begin and the second marks the end. The duration is clamped
        // at 0, so 5.0 then 4.9 gives 0. At least two time values are needed.
        var duration = Math.Max(timeBuf[1] - timeBuf[0], 0);
        var t = new TimeCoded<float []> (timeBuf[0], duration, dataBuf);
        AddDataInternally(t);
    }

    public Span<TimeCoded<float[]>> Read(TimeSpan start, TimeSpan end)
    {
        throw new NotSupportedException();
    }

    public void AdjustOffset(TimeSpan delta)
    {
        // Every stored sample is shifted by the delta in seconds, and the interval is moved to
        // match.
        Map(x => x.WithOffset(delta.TotalSeconds));
        TrackInterval = TrackInterval.WithOffset(delta);
    }

    public void WritePayload()
    {
        throw new NotSupportedException();
    }
    public double ConversionScale { get; }
}
