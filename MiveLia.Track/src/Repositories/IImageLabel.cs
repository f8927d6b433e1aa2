namespace MiveLia.Track.Repositories;

/// <summary>
/// A label that belongs to a whole image, without timing.
/// </summary>
public interface IImageLabel : ILabelPrimitive
{
}
