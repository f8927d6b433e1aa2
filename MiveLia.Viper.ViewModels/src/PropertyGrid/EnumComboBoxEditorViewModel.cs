/*
 * Backs a combo box that edits an enum value. The selected value and the option list are handled
 * as boxed objects, and a chosen value is cast back to the enum and passed to the onSet callback.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class EnumComboBoxEditorViewModel : ReactiveViewModel
{
    private readonly IReactiveTwoWayBinding<Object?> _value;

    private EnumComboBoxEditorViewModel(IObservable<Object?> value, IEnumerable<Object?> options, Action<Object?> onSet)
    {
        _value = CreateTwoWayBinding(value, onSet);
        Options = options;
    }

    public Object? Value
    {
        get => _value.Value;
        set => _value.Value = value;
    }

    public IEnumerable<Object?> Options { get; }

    /// <summary>
    /// Options hold every value of T as returned by Enum.GetValues.
    /// </summary>
    public static EnumComboBoxEditorViewModel Create<T>(IObservable<T> value, Action<T> onSet) where T : Enum
    {
        return new EnumComboBoxEditorViewModel(
            value.Select(v => (Object?)v),
            Array.ConvertAll((T[])Enum.GetValues(typeof(T)), e => (Object?)e),
            v => onSet((T)v!)
        );
    }
}
