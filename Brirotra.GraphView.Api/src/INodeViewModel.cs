/*
 * Observable node with a Position and a method enumerating its connectors.
 */
using System.ComponentModel;

namespace Brirotra.GraphView.Api;

public interface INodeViewModel : INotifyPropertyChanged
{
    Point Position { get; }
    IEnumerable<IConnectorViewModel> GetAllConnectors();
}
