/*
 * CanDrop checks an untyped payload, and OnDrop receives it with a Point position.
 */
namespace Brirotra.GraphView.Api;

public interface IDropHandler
{
    bool CanDrop(object data);
    void OnDrop(object data, Point position);
}
