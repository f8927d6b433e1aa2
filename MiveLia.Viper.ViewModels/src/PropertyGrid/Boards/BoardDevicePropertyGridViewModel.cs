/*
 * Holds a board device's identifier and a read-only Name. Name always reports the latest string
 * emitted by the supplied name stream, through a one-way binding registered under the Name
 * property.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace MiveLia.Viper.ViewModels.PropertyGrid.Boards;

public class BoardDevicePropertyGridViewModel : ReactiveViewModel
{
    public DeviceId DeviceId { get; }

    public string Name => _name.Value;

    public BoardDevicePropertyGridViewModel(
        DeviceId deviceId,
        IObservable<string> deviceName)
    {
        DeviceId = deviceId;
        
        _name = CreateOneWayBinding(deviceName, nameof(Name));
    }

    private readonly IReactiveOneWayBinding<string> _name;
}
