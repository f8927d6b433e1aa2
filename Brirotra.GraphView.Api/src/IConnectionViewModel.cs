/*
 * Observable connection with a direction vector and an untyped connector key for each end.
 */
using System.ComponentModel;

namespace Brirotra.GraphView.Api;

public interface IConnectionViewModel : INotifyPropertyChanged
{
    Vector SourceDirection { get; }
    Vector TargetDirection { get; }

    object SourceConnectorKey { get; }
    object TargetConnectorKey { get; }
}
