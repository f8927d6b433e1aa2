/*
 * Presents a .NET node in the property grid, with its unit name and description and editor
 * collections for its inputs and outputs. Unlike the device variant, every value is read straight
 * from the node stream, with no separate context. One-way bindings back the two read-only
 * properties. The injected factories build one connector editor per parameter id.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using System.ComponentModel;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class DotNetNodePropertyGridViewModel
    : NodePropertyGridViewModel
{
    public DotNetNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Node.DotNet> node,
        IObservable<bool> isReadOnly,
        Func<ParameterId, InputConnectorPropertyEditorViewModel> createInputConnectorPropertyEditor,
        Func<ParameterId, OutputConnectorPropertyEditorViewModel> createOutputConnectorPropertyEditor,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        // Both strings are projected from each node the stream emits.
        _unitNameBinding = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
        _unitDescriptionBinding = CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(UnitDescription));
        // Editors are paired with ids by comparing ParameterId. Inputs and outputs use separate
        // factories because their editor types differ.
        Inputs = this.BindCollectionPropertyAsViewModels(
            node.Select(n => n.Inputs.Ids),
            createInputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(Inputs));
        Outputs = this.BindCollectionPropertyAsViewModels(
            node.Select(n => n.Outputs.Ids),
            createOutputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(Outputs));
    }

    [Category("Unit")]
    [DisplayName("Unit Name")]
    public string UnitName => _unitNameBinding.Value;

    [Category("Unit")]
    [DisplayName("Unit Description")]
    public string UnitDescription => _unitDescriptionBinding.Value;

    protected override int GetSortOrder(Modules.PropertiesTool.Api.IExtendedPropertyModel model)
    {
        // Inputs and Outputs are not listed, so they take the default 100 along with any other
        // property and rank behind the four named here.
        return
            model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(UnitDescription) => 2,
                nameof(IsNodeEnabled) => 3,
                nameof(NodeUserName) => 4,
                _ => 100,
            };
    }

    private readonly IReactiveOneWayBinding<string> _unitNameBinding;
    private readonly IReactiveOneWayBinding<string> _unitDescriptionBinding;
}
