/*
 * Exposes a read-only selection flag, with no setter on this interface.
 */
namespace Brirotra.GraphView.Api;

public interface ISelectable
{
    bool IsSelected { get; }
}
