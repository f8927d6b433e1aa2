/*
 * Edits a shape input contract: a two-way bound default shape and its option list. Setting Default
 * dispatches a new Shape contract with that value and null as the second argument. Options are
 * bound through BindOneOf, which skips null option sets and allows changes only while the editor
 * is not read-only.
 */
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;
using GalnoZo.Embryo.Core;
using MiveLia.Viper.ViewModels;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public partial class ShapeValueContractPropertyEditorViewModel : ParameterValueContractPropertyEditorViewModel
{
    private readonly IReactiveTwoWayBinding<Shape> _defaultValueBinding;

    public ShapeValueContractPropertyEditorViewModel(NodeId nodeId, IObservable<ParameterValueContract.Shape> contract, IObservable<bool> isReadOnly, Action<Message> dispatch)
        : base(ParameterValueType.Shape, isReadOnly)
    {
        _defaultValueBinding = CreateTwoWayBinding(
            contract.Select(c => c.DefaultValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Shape(v, null))),
            nameof(Default)
        );
        
        OneOf = BindOneOf(nodeId, contract.SelectNotNull(c => c.Options), nameof(OneOf), isReadOnly.Select(x => !x), dispatch);
    }

    public Shape Default
    {
        get => _defaultValueBinding.Value;
        set => _defaultValueBinding.Value = value;
    }
}
