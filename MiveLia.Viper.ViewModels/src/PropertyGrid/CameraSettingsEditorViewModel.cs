/*
 * Lists camera settings sorted by pixel count and passes the chosen entry to the supplied
 * callback.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using System;
using System.Collections.Immutable;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class CameraSettingsEditorViewModel : ReactiveViewModel
{
    public CameraSettingsEditorViewModel(IObservable<IImmutableList<CameraSettings>> settings, IObservable<CameraSettings> selectedSettings, Action<CameraSettings> onSettingsChanged)
        : base(null)
    {
        // Sorts ascending by width times height: 640 by 480 gives 307200 and comes before 1280 by
        // 720 at 921600. Entries with the same area compare equal, whatever their shape.
        Settings = BindList(settings).Sort((s1, s2) => (s1.Width * s1.Height).CompareTo(s2.Width * s2.Height));
        _selectedSettings = CreateTwoWayBinding(selectedSettings, onSettingsChanged, nameof(SelectedSettings));
    }

    public IReactiveCollectionView<CameraSettings> Settings { get; }

    public CameraSettings SelectedSettings { get => _selectedSettings.Value; set => _selectedSettings.Value = value; }

    readonly IReactiveTwoWayBinding<CameraSettings> _selectedSettings;
}
