/*
 * Pans by a Vector offset, or zooms by a delta around a Point.
 */
namespace Brirotra.GraphView.Api;

public interface IPanAndZoomHandler
{
    void Pan(Vector delta);
    void ZoomAround(Point point, double delta);
}
