/*
 * Shows an assert node in the property grid. Unit name and description are read-only copies of
 * values from the node stream. The input and test lists are editable, but their add and remove
 * actions only dispatch messages keyed by the node id. The node stream then sends new id lists
 * back, so the shown collections follow the model rather than the clicks. A custom sort order puts
 * the unit fields first, then the node fields, then inputs and tests.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using System;
using System.ComponentModel;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class AssertNodePropertyGridViewModel : NodePropertyGridViewModel
{
    public AssertNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Assert> node,
        IObservable<bool> isReadOnly,
        Func<ParameterId, EditableConnectorPropertyEditorViewModel> createEditableConnectorPropertyEditor,
        Func<int, AssertTestPropertyEditorViewModel> createAssertTestPropertyEditor,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        _unitName = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
        _unitDescription = CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(UnitDescription));
        // Add and remove are both gated by this negation, so a read-only node still shows both
        // lists but cannot change their length.
        var canUpdate = isReadOnly.Select(i => !i);

        // Inputs
        Inputs = BindEditableCollectionPropertyAsViewModels(
            node.Select(n => n.Inputs.Ids),
            createEditableConnectorPropertyEditor,
            (vm, id) => vm.Id == id,
            () => dispatch(new Message.AddInputToAssertNode(key.NodeId)),
            canUpdate,
            vm => dispatch(new Message.RemoveInputFromAssertNode(key.NodeId, vm.Id)),
            canUpdate,
            nameof(Inputs));

        // The predicate pairs an existing test editor with a test id, and the factory builds new
        // editors from the integer id.
        Tests = BindEditableCollectionPropertyAsViewModels(
            node.Select(n => n.Tests.Ids),
            createAssertTestPropertyEditor,
            (vm, id) => vm.Id == id,
            () => dispatch(new Message.AddTestToAssertNode(key.NodeId)),
            canUpdate,
            vm => dispatch(new Message.RemoveTestFromAssertNode(key.NodeId, vm.Id)),
            canUpdate,
            nameof(Tests));
    }

    [Category("Unit")]
    [DisplayName("Unit Name")]
    public string UnitName => _unitName.Value;

    [Category("Unit")]
    [DisplayName("Unit Description")]
    public string UnitDescription => _unitDescription.Value;

    protected override int GetSortOrder(IExtendedPropertyModel model)
    {
        // Properties not listed here get 100 and so follow all six named ones; for example, Tests
        // at 6 comes before any such property.
        return model.Name switch
        {
            nameof(UnitName) => 1,
            nameof(UnitDescription) => 2,
            nameof(IsNodeEnabled) => 3,
            nameof(NodeUserName) => 4,
            nameof(Inputs) => 5,
            nameof(Tests) => 6,
            _ => 100,
        };
    }

    readonly IReactiveOneWayBinding<string> _unitName;
    readonly IReactiveOneWayBinding<string> _unitDescription;
}
