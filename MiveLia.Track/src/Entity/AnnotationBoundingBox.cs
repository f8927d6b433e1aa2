/*
 * A box given by its center and its size; each edge lies half the size away, e.g. X 10 and Width 4
 * give Left 8 and Right 12.
 */
namespace MiveLia.Track.Entity;

public record AnnotationBoundingBox(
    double X,
    double Y,
    double Width,
    double Height) {
    public double Left => X - Width / 2.0;
    public double Right => X + Width / 2.0;
    public double Top => Y - Height / 2.0;
    public double Bottom => Y + Height / 2.0;
}
