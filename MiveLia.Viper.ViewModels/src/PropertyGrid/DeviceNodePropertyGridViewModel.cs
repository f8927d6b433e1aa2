/*
 * Presents a device node in the property grid. On top of the base node view model it adds the
 * device's display name and description. It also adds three editor collections: one for the
 * device's fixed inputs, and two for the dynamic stream inputs and outputs that the link context
 * holds for this node. All of it is read from the node context stream rather than from the node
 * itself. Each connector id becomes an editor view model made by the injected factories, and
 * GetSortOrder fixes where each property appears.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class DeviceNodePropertyGridViewModel
    : NodePropertyGridViewModel
{
    public DeviceNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<NodeContext> nodeContext,
        IObservable<Node.Device> node,
        IObservable<bool> isReadOnly,
        Func<ParameterId, InputConnectorPropertyEditorViewModel> createInputConnectorPropertyEditor,
        Func<ParameterId, OutputConnectorPropertyEditorViewModel> createOutputConnectorPropertyEditor,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        // Name and description are projected from every context the stream emits, and each
        // binding's Value backs the matching read-only property.
        _deviceNameBinding = CreateOneWayBinding(nodeContext.Select(n => n.UnitDisplayName), nameof(DeviceName));
        _deviceDescriptionBinding = CreateOneWayBinding(nodeContext.Select(n => n.UnitDescription), nameof(DeviceDescription));
        // The matcher pairs an editor with an id by comparing its ParameterId; a context without a
        // Device yields null ids here.
        Inputs = this.BindCollectionPropertyAsViewModels(
            nodeContext.SelectNotNullDistinct(c => c.Device?.Inputs.Ids),
            createInputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(Inputs));
        // Stream connectors are looked up in the link context by this node's id. A null link
        // context, or no entry for the id, gives null ids rather than an error.
        StreamInputs = this.BindCollectionPropertyAsViewModels(
            nodeContext.SelectNotNullDistinct(c => c.LinkContext?.DynamicInputs.GetValueOrDefault(c.Node.Id)?.Ids),
            createInputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(StreamInputs));
        StreamOutputs = this.BindCollectionPropertyAsViewModels(
            nodeContext.SelectNotNullDistinct(c => c.LinkContext?.DynamicOutputs.GetValueOrDefault(c.Node.Id)?.Ids),
            createOutputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(StreamOutputs));
    }

    [Category("Device")]
    [DisplayName("Device Name")]
    public string DeviceName => _deviceNameBinding.Value;

    [Category("Device")]
    [DisplayName("Device Description")]
    public string DeviceDescription => _deviceDescriptionBinding.Value;

    protected override int GetSortOrder(Modules.PropertiesTool.Api.IExtendedPropertyModel model)
    {
        // Listed names get ranks 1 to 7. Any other name gets 100, so every property not listed
        // here shares that rank behind the seven.
        return
            model.Name switch
            {
                nameof(DeviceName) => 1,
                nameof(DeviceDescription) => 2,
                nameof(IsNodeEnabled) => 3,
                nameof(NodeUserName) => 4,
                nameof(Inputs) => 5,
                nameof(StreamInputs) => 6,
                nameof(StreamOutputs) => 7,
                _ => 100,
            };
    }

    private readonly IReactiveOneWayBinding<string> _deviceNameBinding;
    private readonly IReactiveOneWayBinding<string> _deviceDescriptionBinding;
}
