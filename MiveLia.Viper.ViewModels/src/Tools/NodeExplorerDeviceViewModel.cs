/*
 * Represents one device under a board in the node explorer. Its name and type come from
 * observables, the owning board's id and name are fixed at construction, and its selection flag
 * dispatches a device selection message.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace MiveLia.Viper.ViewModels.Tools;

public class NodeExplorerDeviceViewModel : ReactiveViewModel, ISelectable
{
    public NodeExplorerDeviceViewModel(
        BoardId boardId,
        string boardName,
        DeviceId id,
        Action<Message> dispatch,
        IObservable<string> name,
        IObservable<DeviceType> deviceType)
    {
        _isSelected = new BehaviorSubject<bool>(false);

        BoardId = boardId;
        // BoardName is copied once, so it keeps the board's name from when this view model was
        // made, even if the board is renamed later.
        BoardName = boardName;
        DeviceId = id;

        _name = CreateOneWayBinding(name, nameof(Name));
        _deviceType = CreateOneWayBinding(deviceType, nameof(DeviceType));

        // Only true values dispatch. The false replayed on subscription and any later deselection
        // send nothing.
        _isSelected.Subscribe(_ =>
        {
            if (_isSelected.Value)
            {
                dispatch(new Message.SelectNodeExplorerDevice(BoardId, DeviceId));
            }
        });
    }

    private readonly BehaviorSubject<bool> _isSelected;
    private readonly IReactiveOneWayBinding<string> _name;
    private readonly IReactiveOneWayBinding<DeviceType> _deviceType;

    public bool IsSelected
    {
        get => _isSelected.Value;
        set => _isSelected.OnNext(value);
    }

    public BoardId BoardId { get; }

    public string BoardName { get; }

    public DeviceId DeviceId { get; }

    public string Name => _name.Value;

    public DeviceType DeviceType => _deviceType.Value;
}
