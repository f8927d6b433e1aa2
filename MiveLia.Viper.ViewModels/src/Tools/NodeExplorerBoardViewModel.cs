/*
 * Represents a board in the node explorer. Its name follows an observable, its device list is
 * built from a stream of device ids through a factory supplied by the caller, and selecting it
 * dispatches a board selection message.
 */
using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace MiveLia.Viper.ViewModels.Tools;

public class NodeExplorerBoardViewModel : ReactiveViewModel, ISelectable
{
    public NodeExplorerBoardViewModel(
        BoardId id,
        Action<Message> dispatch,
        IObservable<string> name,
        IObservable<IImmutableList<DeviceId>> deviceIds,
        Func<BoardId, string, DeviceId, NodeExplorerDeviceViewModel> createNodeExplorerDeviceViewModels)
    {
        _isSelected = new BehaviorSubject<bool>(false);

        BoardId = id;

        // This binding must exist before Devices is built, because the device factory reads Name,
        // which reads this binding.
        _name = CreateOneWayBinding(name, nameof(Name));

        Devices = BindListAsViewModels(
            deviceIds,
            deviceId => createNodeExplorerDeviceViewModels(BoardId, Name, deviceId),
            (vm, deviceId) => vm.DeviceId == deviceId);

        // BehaviorSubject replays its current value, false, on subscription, so nothing is
        // dispatched at construction. After that, each assignment of true dispatches, even if the
        // board is already selected, and false dispatches nothing.
        _isSelected.Subscribe(_ =>
        {
            if (_isSelected.Value)
            {
                dispatch(new Message.SelectNodeExplorerBoard(BoardId));
            }
        });
    }

    private readonly BehaviorSubject<bool> _isSelected;
    private readonly IReactiveOneWayBinding<string> _name;

    public bool IsSelected
    {
        get => _isSelected.Value;
        set => _isSelected.OnNext(value);
    }

    public BoardId BoardId { get; }

    public string Name => _name.Value;

    public IReactiveList<NodeExplorerDeviceViewModel> Devices { get; }
}
