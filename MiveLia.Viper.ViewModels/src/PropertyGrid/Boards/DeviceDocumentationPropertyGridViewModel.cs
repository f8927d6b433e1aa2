/*
 * Read-only property-grid page that documents one board device. Its constructor turns the supplied
 * name, description and device-type streams into one-way bound properties. It maps the stream of
 * input parameter ids onto a reactive list of parameter documentation view models, built with the
 * injected factory. The page acts as its own property-tool header, rendered through a named
 * template, and it asks for only that header to be shown.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Documentation.Parameters;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace MiveLia.Viper.ViewModels.PropertyGrid.Boards;

public class DeviceDocumentationPropertyGridViewModel : PropertyGridViewModel, IHasPropertyGridHeader
{
    private readonly BoardId _boardId;
    private readonly DeviceId _deviceId;

    /// <summary>
    /// The Category, DisplayName and Description attributes from System.ComponentModel group and
    /// label these properties in the grid. The three device properties share the "Device" category.
    /// </summary>
    [Category("Device")]
    [DisplayName("Name")]
    [Description("User friendly name of the device.")]
    public string Name => _name.Value;

    [Category("Device")]
    [DisplayName("Description")]
    [Description("User friendly description of the device.")]
    public string Description => _description.Value;

    [Category("Device")]
    [DisplayName("Type")]
    [Description("The type of device.")]
    public string DeviceType => _deviceType.Value;

    [Category("Inputs")]
    public IReactiveList<UnitDocumentationInputParameterViewModel> InputParameters { get; }
    
    public DeviceDocumentationPropertyGridViewModel(
        PropertyGridKey key,
        BoardId boardId,
        DeviceId deviceId,
        IObservable<string> name,
        IObservable<string> description,
        IObservable<string> deviceType,
        IObservable<IImmutableList<ParameterId>> inputParameterIds,
        Func<ParameterId, UnitDocumentationInputParameterViewModel> createUnitDocumentationInputParameterViewModel)
        : base(key)
    {
        _boardId = boardId;
        _deviceId = deviceId;
        
        _name = CreateOneWayBinding(name, nameof(Name));
        _description = CreateOneWayBinding(description, nameof(Description));
        _deviceType = CreateOneWayBinding(deviceType, nameof(DeviceType));

        // The lambda tells the list binding which existing view model belongs to a given parameter
        // id by comparing the view model's Id. The factory is called to create the view model for
        // an id.
        InputParameters = BindListAsViewModels(
            inputParameterIds,
            createUnitDocumentationInputParameterViewModel,
            (vm, id) => vm.Id == id);
    }

    /// <summary>
    /// The header content is this view model itself. The template key below names the view used to
    /// draw it.
    /// </summary>
    public object? PropertyToolHeader => this;

    public string? PropertyToolHeaderTemplate => "DeviceDocumentationPropertyHeaderTemplate";

    public bool ShowHeaderOnly => true;

    private readonly IReactiveOneWayBinding<string> _name;
    private readonly IReactiveOneWayBinding<string> _description;
    private readonly IReactiveOneWayBinding<string> _deviceType;
}
