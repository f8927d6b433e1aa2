/*
 * View models for one entry in a contract's option list. The non-generic class builds its
 * ReactiveViewModel base with null and exposes the base's error state through explicit
 * INotifyDataErrorInfo members. The generic class repeats that forwarding and adds a display name
 * and a typed value, each two-way bound to its option stream.
 */
using System.Collections;
using System.ComponentModel;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public class ValueOptionPropertyEditorViewModel : ReactiveViewModel, INotifyDataErrorInfo
{
    public ValueOptionPropertyEditorViewModel()
        : base(null)
    {
    }

    bool INotifyDataErrorInfo.HasErrors => base.HasErrors;

    event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
    {
        add => base.ErrorsChanged += value;
        remove => base.ErrorsChanged -= value;
    }

    IEnumerable INotifyDataErrorInfo.GetErrors(string? propertyName) => base.GetErrors(propertyName);
}

public class ValueOptionPropertyEditorViewModel<T> : ValueOptionPropertyEditorViewModel, INotifyDataErrorInfo
{
    private readonly IReactiveTwoWayBinding<T> _value;
    private readonly IReactiveTwoWayBinding<string> _name;

    /// <summary>
    /// Index stays fixed for the life of the view model. Both setters dispatch messages addressed
    /// by the node id and this index, so the item always edits whatever option sits at that
    /// position.
    /// </summary>
    public ValueOptionPropertyEditorViewModel(NodeId nodeId, int index, IObservable<ValueOption<T>> option, Action<Message> dispatch)
    {
        Index = index;

        _name = CreateTwoWayBinding(
            option.Select(s => s.DisplayName),
            v => dispatch(new Message.SetInputNodeValueContractOneOfOptionName(nodeId, index, v)),
            nameof(Name)
        );

        _value = CreateTwoWayBinding(
            option.Select(s => s.Value),
            v => dispatch(new Message.SetInputNodeValueContractOneOfOptionValue(nodeId, index, v!)),
            nameof(Value)
        );
    }

    public int Index { get; }

    public string Name
    {
        get => _name.Value;
        set => _name.Value = value;
    }

    public T Value
    {
        get => _value.Value;
        set => _value.Value = value;
    }

    bool INotifyDataErrorInfo.HasErrors => base.HasErrors;

    event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
    {
        add => base.ErrorsChanged += value;
        remove => base.ErrorsChanged -= value;
    }

    IEnumerable INotifyDataErrorInfo.GetErrors(string? propertyName) => base.GetErrors(propertyName);
}
