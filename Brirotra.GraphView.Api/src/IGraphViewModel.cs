/*
 * Observable root model exposing the graph's nodes and connections as enumerable sequences.
 */
using System.ComponentModel;

namespace Brirotra.GraphView.Api;

public interface IGraphViewModel : INotifyPropertyChanged
{
    IEnumerable<INodeViewModel> Nodes { get; }
    IEnumerable<IConnectionViewModel> Connections { get; }
}
