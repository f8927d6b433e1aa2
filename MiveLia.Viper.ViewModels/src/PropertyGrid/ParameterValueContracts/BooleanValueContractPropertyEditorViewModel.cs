/*
 * Exposes a boolean value contract's default as an editable property. The value follows the
 * contract stream, and each edit dispatches SetInputNodeValueContract with a new Boolean contract
 * built from the edited value. The option list is bound separately through BindOneOf.
 */
using System;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public partial class BooleanValueContractPropertyEditorViewModel : ParameterValueContractPropertyEditorViewModel
{
    private readonly IReactiveTwoWayBinding<bool> @default;

    public BooleanValueContractPropertyEditorViewModel(
        NodeId nodeId,
        IObservable<ParameterValueContract.Boolean> contract,
        IObservable<bool> isReadOnly,
        Action<Message> dispatch)
        : base(ParameterValueType.Boolean, isReadOnly)
    {
        this.@default = CreateTwoWayBinding(
            contract.Select(c => c.DefaultValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Boolean(v, null))),
            nameof(Default));

        // The negated read-only flag is what BindOneOf receives, so option editing is allowed
        // exactly while isReadOnly is false.
        OneOf = this.BindOneOf(
            nodeId,
            contract.SelectNotNull(c => c.Options),
            nameof(OneOf),
            isReadOnly.Select(x => !x),
            dispatch);
    }

    public bool Default
    {
        get => @default.Value;
        set => @default.Value = value;
    }
}
