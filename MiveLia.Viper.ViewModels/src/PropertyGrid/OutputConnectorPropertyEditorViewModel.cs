/*
 * Property editor for an output connector. The read-only and connected state go to the base class.
 * The output parameter's display name, description and value type are each held by a one-way
 * binding, so the overriding properties are read-only and follow the latest parameter.
 */
using System;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;
using static System.Reactive.Linq.Observable;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class OutputConnectorPropertyEditorViewModel : ConnectorPropertyEditorViewModel
{
    readonly IReactiveOneWayBinding<string> displayNameBinding;
    readonly IReactiveOneWayBinding<string?> descriptionBinding;
    readonly IReactiveOneWayBinding<ParameterValueType> valueTypeBinding;

    public OutputConnectorPropertyEditorViewModel(
        ConnectorId id,
        IObservable<bool> isReadOnly,
        IObservable<bool> isConnected,
        IObservable<OutputParameter> outputParameter)
        : base(id, isReadOnly, isConnected)
    {
        // When the parameter has no display name, its id name is used; for example, a null display
        // name with id name "Result" shows "Result".
        displayNameBinding = CreateOneWayBinding(outputParameter.Select(p => p.DisplayName ?? p.Id.Name), nameof(DisplayName));
        descriptionBinding = CreateOneWayBinding(outputParameter.Select(p => p.Description), nameof(Description));
        valueTypeBinding = CreateOneWayBinding(outputParameter.Select(p => p.ValueType), nameof(ValueType));
    }

    public override string DisplayName => displayNameBinding.Value;
    public override string? Description => descriptionBinding.Value;
    public override ParameterValueType ValueType => valueTypeBinding.Value;
}
