/*
 * Binds an integer contract's default, minimum and maximum as three two-way properties fed from
 * the contract stream. Editing any one of them dispatches SetInputNodeValueContract with a new
 * Integer contract. That contract combines the edited value with the current values of the other
 * two properties, as read through their getters at dispatch time. Options are bound through
 * BindOneOf and are editable while the node is not read-only.
 */
using System;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public partial class IntegerValueContractPropertyEditorViewModel : ParameterValueContractPropertyEditorViewModel
{
    private readonly IReactiveTwoWayBinding<int> defaultValue;
    private readonly IReactiveTwoWayBinding<int?> minimum;
    private readonly IReactiveTwoWayBinding<int?> maximum;

    public IntegerValueContractPropertyEditorViewModel(
        NodeId nodeId,
        IObservable<ParameterValueContract.Integer> contract,
        IObservable<bool> isReadOnly,
        Action<Message> dispatch)
        : base(ParameterValueType.Integer, isReadOnly)
    {
        // With Minimum 0 and Maximum 10, setting DefaultValue to 5 dispatches Integer(5, 0, 10,
        // null).
        defaultValue = CreateTwoWayBinding(
            contract.Select(c => c.DefaultValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Integer(v, Minimum, Maximum, null))),
            nameof(DefaultValue));

        // Minimum and Maximum are nullable and pass through unchanged, so null reaches the
        // dispatched contract as is.
        minimum = CreateTwoWayBinding(
            contract.Select(c => c.MinValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Integer(DefaultValue, v, Maximum, null))),
            nameof(Minimum));

        maximum = CreateTwoWayBinding(
            contract.Select(c => c.MaxValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Integer(DefaultValue, Minimum, v, null))),
            nameof(Maximum));

        OneOf = this.BindOneOf(
            nodeId,
            contract.SelectNotNull(c => c.Options),
            nameof(OneOf),
            isReadOnly.Select(x => !x),
            dispatch);
    }

    public int DefaultValue
    {
        get => defaultValue.Value;
        set => defaultValue.Value = value;
    }

    public int? Minimum
    {
        get => minimum.Value;
        set => minimum.Value = value;
    }

    public int? Maximum
    {
        get => maximum.Value;
        set => maximum.Value = value;
    }
}
