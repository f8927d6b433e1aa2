/*
 * Property grid view model for a unit node, adding to the base node properties. It exposes
 * read-only UnitName and UnitDescription under the Unit category. It also exposes Inputs and
 * Outputs, collections of connector editors built from lists of parameter ids through the supplied
 * factories. GetSortOrder fixes the order of the main rows.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using MiveLia.Modules.PropertiesTool.Api;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public partial class UnitNodePropertyGridViewModel : NodePropertyGridViewModel
{
    private readonly IReactiveOneWayBinding<string> unitName;
    private readonly IReactiveOneWayBinding<string> unitDescription;

    public UnitNodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Node.Unit> node,
        IObservable<bool> isReadOnly,
        IObservable<string> unitName,
        IObservable<string> unitDescription,
        IObservable<IImmutableList<ParameterId>> inputParameterIds,
        IObservable<IImmutableList<ParameterId>> outputParameterIds,
        Func<ParameterId, InputConnectorPropertyEditorViewModel> createInputConnectorPropertyEditor,
        Func<ParameterId, OutputConnectorPropertyEditorViewModel> createOutputConnectorPropertyEditor,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key, node, isReadOnly, createNodeViewModel, dispatch)
    {
        // Both unit texts are one-way bindings and have no setters, so the grid shows them as
        // read-only.
        this.unitName = CreateOneWayBinding(unitName, nameof(UnitName));
        this.unitDescription = CreateOneWayBinding(unitDescription, nameof(UnitDescription));
        // An editor is paired with a parameter id when its Id.ParameterId equals that id; new ids
        // get editors from createInputConnectorPropertyEditor.
        Inputs = BindCollectionPropertyAsViewModels(
            inputParameterIds,
            createInputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(Inputs));
        // Outputs follow the same pattern as Inputs but use the output id list and output editor
        // factory.
        Outputs = BindCollectionPropertyAsViewModels(
            outputParameterIds,
            createOutputConnectorPropertyEditor,
            (vm, i) => vm.Id.ParameterId == i,
            nameof(Outputs));
    }

    [Category("Unit")]
    [DisplayName("Unit Name")]
    public string UnitName => unitName.Value;

    [Category("Unit")]
    [DisplayName("Unit Description")]
    public string UnitDescription => unitDescription.Value;

    /// <summary>
    /// UnitName, IsNodeEnabled, NodeUserName, Inputs and Outputs get ranks 1 to 5; any other name
    /// gets 100, so UnitDescription ranks after Outputs.
    /// </summary>
    protected override int GetSortOrder(IExtendedPropertyModel model)
        => model.Name switch
        {
            nameof(UnitName) => 1,
            nameof(IsNodeEnabled) => 2,
            nameof(NodeUserName) => 3,
            nameof(Inputs) => 4,
            nameof(Outputs) => 5,
            _ => 100
        };
}
