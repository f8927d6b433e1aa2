namespace Brirotra.Storage;

/// <summary>A sample with its time: begin and duration in seconds.</summary>
public sealed class TimeCoded<T>
{
    public TimeCoded(double begin, double duration, T value)
    {
        Begin = begin;
        Duration = duration;
        Value = value;
    }

    public double Begin { get; }

    public double Duration { get; }

    public T Value { get; }
}
