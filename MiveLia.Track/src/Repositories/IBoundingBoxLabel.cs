/*
 * Image label that adds a rectangle, given as position and size in doubles.
 */
namespace MiveLia.Track.Repositories;

public interface IBoundingBoxLabel : IImageLabel
{
    double X { get; }
    double Y { get; }
    double Width { get; }
    double Height { get; }
}
