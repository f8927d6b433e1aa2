/*
 * Declares a view model that lets outside code raise its property-changed and errors-changed
 * notifications.
 */
using System.ComponentModel;

namespace GalnoZo.Embryo.ReactiveUI;

public interface IReactiveViewModel : INotifyPropertyChanged
{
    void RaisePropertyChanged(PropertyChangedEventArgs args);

    void RaiseErrorsChanged(DataErrorsChangedEventArgs args);
}
