/*
 * Supplies an untyped payload, the same object type that IDropHandler accepts.
 */
namespace Brirotra.GraphView.Api;

public interface IDragHandler
{
    object GetData();
}
