/*
 * Builds the property-grid view model for an expression node from a stream of node snapshots. Unit
 * name and unit description are read-only bindings, and the expression text has its own child
 * editor. Inputs and output are shown as connector editors keyed by ParameterId. Adding or
 * removing an input only dispatches a message carrying key.NodeId, and both actions are enabled
 * only while the grid is not read-only. GetSortOrder fixes the order in which the grid lists these
 * properties.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class ExpressionNodePropertyGridViewModel : NodePropertyGridViewModel
{
    private readonly IReactiveOneWayBinding<String> _unitName;
    private readonly IReactiveOneWayBinding<String> _unitDescription;
    private readonly IReactiveOneWayBinding<EditableConnectorPropertyEditorViewModel?> _output;

    public ExpressionNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Node.Expression> node,
        IObservable<Boolean> isReadOnly,
        Func<ExpressionPropertyEditorViewModel> createExpressionPropertyEditor,
        Func<ParameterId, EditableConnectorPropertyEditorViewModel> createEditableInputConnectorPropertyEditor,
        Func<ParameterId, EditableConnectorPropertyEditorViewModel> createEditableOutputConnectorPropertyEditor,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        _unitName = CreateOneWayBinding(node.Select(n => n.UnitName));
        _unitDescription = CreateOneWayBinding(node.Select(n => n.UnitDescription));

        Expression = AddChildViewModel(createExpressionPropertyEditor);

        var notIsReadOnly = isReadOnly.Select(i => !i);

        // match compares an existing editor's Id with each id from node.Inputs.Ids, and create
        // makes an editor from an id.
        Inputs = BindEditableCollectionPropertyAsViewModels<ParameterId, EditableConnectorPropertyEditorViewModel>(
            values: node.Select(n => n.Inputs.Ids),
            create: createEditableInputConnectorPropertyEditor,
            match: (vm, id) => vm.Id == id,
            onAddItem: () =>
            {
                dispatch(new Message.AddInputToExpressionNode(key.NodeId));
            },
            canAddItem: notIsReadOnly,
            onRemoveItem: vm =>
            {
                dispatch(new Message.RemoveInputFromExpressionNode(key.NodeId, vm.Id));
            },
            canRemoveItem: notIsReadOnly, propertyName: nameof(Inputs)
        );

        // The single output connector is bound the same way, with equals comparing the current
        // editor's Id to the output id.
        _output = CreateOneWayAsViewModelBinding(
            source: node.Select(n => n.Output.Id),
            createViewModelFromSource: createEditableOutputConnectorPropertyEditor,
            equals: (vm, id) => vm.Id == id);
    }

    [Category("Unit")]
    [DisplayName("Unit Name")]
    public String UnitName => _unitName.Value;

    [Category("Unit")]
    [DisplayName("Unit Description")]
    public String UnitDescription => _unitDescription.Value;

    [Category("Expression")]
    public ExpressionPropertyEditorViewModel Expression { get; }

    [Category("Output")]
    public EditableConnectorPropertyEditorViewModel? Output => _output.Value;

    protected override Int32 GetSortOrder(IExtendedPropertyModel model)
    {
        var name = model.Name;

        // Lower numbers sort first, so UnitName gets 1 and Output gets 7. Any other property name
        // gets 100, which places it after all the listed ones.
        return name switch
        {
            nameof(UnitName) => 1,
            nameof(UnitDescription) => 2,
            nameof(IsNodeEnabled) => 3,
            nameof(NodeUserName) => 4,
            nameof(Inputs) => 5,
            nameof(Expression) => 6,
            nameof(Output) => 7,
            _ => 100
        };
    }
}
