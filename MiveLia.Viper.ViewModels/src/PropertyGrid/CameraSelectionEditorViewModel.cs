/*
 * Lets the user pick a camera from a sorted list. The command only dispatches a load-devices
 * message. Selection changes go out through the supplied callback rather than being stored in this
 * class.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using System;
using System.Collections.Immutable;
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class CameraSelectionEditorViewModel : ReactiveViewModel
{
    public CameraSelectionEditorViewModel(IObservable<IImmutableList<Camera>> cameras, IObservable<Camera> selectedCamera, Action<Camera> onCameraChanged, Action<Message> dispatch)
        : base(null)
    {
        LoadImageDevicesCommand = BindCommand(() => dispatch(new Message.LoadCameraDevices()));
        Cameras = BindList(cameras).Sort(CompareCameras);
        _selectedCamera = CreateTwoWayBinding(selectedCamera, onCameraChanged, nameof(SelectedCamera));
    }

    public ICommand LoadImageDevicesCommand { get; }

    public IReactiveCollectionView<Camera> Cameras { get; }

    public Camera SelectedCamera { get => _selectedCamera.Value; set => _selectedCamera.Value = value; }

    /// <summary>
    /// Orders by name, with source kind as the tie-break, using invariant, case-sensitive
    /// comparison. Two cameras both named Cam are ordered by their source kind, and zero comes back
    /// only when both fields match.
    /// </summary>
    static int CompareCameras(Camera c1, Camera c2)
    {
        int result = string.Compare(c1.Name, c2.Name, StringComparison.InvariantCulture);
        if (result == 0)
        {
            result = string.Compare(c1.SourceKind, c2.SourceKind, StringComparison.InvariantCulture);
        }

        return result;
    }

    readonly IReactiveTwoWayBinding<Camera> _selectedCamera;
}
