/*
 * Edits a string input contract's default value and option list. Setting Default dispatches a new
 * String contract with the value, followed by null and false as its remaining arguments.
 */
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;
using GalnoZo.Embryo.Core;
using MiveLia.Viper.ViewModels;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public partial class StringValueContractPropertyEditorViewModel : ParameterValueContractPropertyEditorViewModel
{
    private readonly IReactiveTwoWayBinding<string> _defaultValueBinding;

    public StringValueContractPropertyEditorViewModel(NodeId nodeId, IObservable<ParameterValueContract.String> contract, IObservable<bool> isReadOnly, Action<Message> dispatch)
        : base(ParameterValueType.String, isReadOnly)
    {
        _defaultValueBinding = CreateTwoWayBinding(
            contract.Select(c => c.DefaultValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.String(v, null, false))),
            nameof(Default)
        );
        
        // Unlike the real and shape editors, this one does not filter out null option sets.
        // BindOneOf turns a null option set into an empty collection.
        OneOf = BindOneOf(nodeId, contract.Select(c => c.Options), nameof(OneOf), isReadOnly.Select(x => !x), dispatch);
    }

    public string Default
    {
        get => _defaultValueBinding.Value;
        set => _defaultValueBinding.Value = value;
    }
}
