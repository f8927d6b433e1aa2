/*
 * Lets a view pick a ParameterValueType from a list of options. The selected value, the options
 * and the read-only flag each come from an observable. Setting Value hands the new type to onSet.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class ParameterValueTypeSelectionValueEditorViewModel : ReactiveViewModel
{
    private readonly IReactiveOneWayBinding<IEnumerable<ParameterValueType>> options;
    private readonly IReactiveOneWayBinding<bool> isReadOnly;
    private readonly IReactiveTwoWayBinding<ParameterValueType> value;

    public ParameterValueTypeSelectionValueEditorViewModel(
        IObservable<ParameterValueType> value,
        IObservable<IEnumerable<ParameterValueType>> options,
        IObservable<bool> isReadOnly,
        Action<ParameterValueType> onSet)
    {
        // Value is the only two-way binding, while Options and IsReadOnly only reflect their
        // streams' latest values.
        this.value = CreateTwoWayBinding(value, onSet, nameof(Value));
        this.options = CreateOneWayBinding(options, nameof(Options));
        this.isReadOnly = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
    }

    public ParameterValueType Value
    {
        get => value.Value;
        // In the setter the keyword value shadows the field, so the field is reached through this;
        // in the getter, plain value names the field.
        set => this.value.Value = value;
    }

    public IEnumerable<ParameterValueType> Options => options.Value;

    public bool IsReadOnly => isReadOnly.Value;
}
