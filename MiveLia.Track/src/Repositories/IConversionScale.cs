namespace MiveLia.Track.Repositories;

/// <summary>
/// A value of 0.5 asks for half of the service's maximum size.
/// </summary>
public interface IConversionScale
{
    // (0,1) where 1 means 100% of service's max size
    // Meant to limit resource usage
    double ConversionScale { get; }
}
