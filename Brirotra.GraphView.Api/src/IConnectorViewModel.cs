/*
 * Observable connector exposing its connection state, an untyped key and a direction vector.
 */
using System.ComponentModel;

namespace Brirotra.GraphView.Api;

public interface IConnectorViewModel : INotifyPropertyChanged
{
    bool IsConnected { get; }
    object ConnectorKey { get; }
    Vector Direction { get; }
}
