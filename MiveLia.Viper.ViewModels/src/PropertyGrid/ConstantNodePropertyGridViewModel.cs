/*
 * Shows a constant node in the property grid. Unit name and description are copied from the node
 * stream. The output value appears through a connector editor built by the supplied factory. A
 * type selector dispatches type changes for this node, with the offered types and whether a change
 * is allowed coming from separate streams.
 */
using GalnoZo.Embryo.ReactiveUI;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class ConstantNodePropertyGridViewModel : NodePropertyGridViewModel
{
    public ConstantNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Constant> node,
        IObservable<bool> isReadOnly,
        IObservable<bool> canChangeType,
        IObservable<IEnumerable<ParameterValueType>> validTypes,
        Func<NodeViewModel> createNodeViewModel,
        Func<ParameterId, EditableOutputConnectorPropertyEditorViewModel> createInputConnectorPropertyEditor,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        _unitName = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
        _unitDescription = CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(UnitDescription));
        // The predicate decides whether the current editor belongs to the output id by comparing
        // only the parameter part of its connector id.
        _value = CreateOneWayAsViewModelBinding(
            node.Select(n => n.Output.Id),
            createInputConnectorPropertyEditor,
            (vm, id) => vm.Id.ParameterId == id,
            nameof(Value));

        // Picking a type only dispatches UpdateConstantNodeType for this node; the shown type
        // comes back through the node stream.
        Type = AddChildViewModel(() => new ParameterValueTypeSelectionValueEditorViewModel(
            node.Select(n => n.ValueType),
            validTypes,
            canChangeType,
            v => dispatch(new Message.UpdateConstantNodeType(key.NodeId, v))));
    }

    [Category("Unit")]
    [DisplayName("Unit Name")]
    public string UnitName => _unitName.Value;

    [Category("Unit")]
    [DisplayName("Unit Description")]
    public string UnitDescription => _unitDescription.Value;

    [Category("Node")]
    public EditableOutputConnectorPropertyEditorViewModel Value => _value.Value;

    [Category("Node")]
    public ParameterValueTypeSelectionValueEditorViewModel Type { get; }

    protected override int GetSortOrder(IExtendedPropertyModel model)
    {
        // Only three names are ranked here. UnitDescription, Value and Type all get 100, so they
        // come after NodeUserName at 3.
        return model.Name switch
        {
            nameof(UnitName) => 1,
            nameof(IsNodeEnabled) => 2,
            nameof(NodeUserName) => 3,
            _ => 100,
        };
    }

    readonly IReactiveOneWayBinding<string> _unitName;
    readonly IReactiveOneWayBinding<string> _unitDescription;
    readonly IReactiveOneWayBinding<EditableOutputConnectorPropertyEditorViewModel> _value;
}
