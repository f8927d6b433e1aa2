/*
 * Edits a real-number input contract: its default value, an optional minimum and maximum, and its
 * option list. Each setter dispatches a whole new Real contract. It is built from the edited value
 * plus the current values of the other two properties, so editing one field resends the others
 * unchanged.
 */
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public partial class RealValueContractPropertyEditorViewModel : ParameterValueContractPropertyEditorViewModel
{
    private readonly IReactiveTwoWayBinding<double> _defaultValueBinding;
    /// <summary>
    /// Minimum and Maximum are nullable, so either bound may be absent.
    /// </summary>
    private readonly IReactiveTwoWayBinding<double?> _minimumBinding;
    private readonly IReactiveTwoWayBinding<double?> _maximumBinding;

    public RealValueContractPropertyEditorViewModel(NodeId nodeId, IObservable<ParameterValueContract.Real> contract, IObservable<bool> isReadOnly, Action<Message> dispatch)
        : base(ParameterValueType.Real, isReadOnly)
    {
        _defaultValueBinding = CreateTwoWayBinding(
            contract.Select(c => c.DefaultValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Real(v, Minimum, Maximum, null))),
            nameof(DefaultValue)
        );
        
        _minimumBinding = CreateTwoWayBinding(
            contract.Select(c => c.MinValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Real(DefaultValue, v, Maximum, null))),
            nameof(Minimum)
        );
        
        _maximumBinding = CreateTwoWayBinding(
            contract.Select(c => c.MaxValue),
            v => dispatch(new Message.SetInputNodeValueContract(nodeId, new ParameterValueContract.Real(DefaultValue, Minimum, v, null))),
            nameof(Maximum)
        );

        // SelectNotNull drops emissions whose Options is null. The option commands are enabled
        // only while the editor is not read-only.
        OneOf = BindOneOf(nodeId, contract.SelectNotNull(c => c.Options), nameof(OneOf), isReadOnly.Select(x => !x), dispatch);
    }

    public double DefaultValue
    {
        get => _defaultValueBinding.Value;
        set => _defaultValueBinding.Value = value;
    }

    public double? Minimum
    {
        get => _minimumBinding.Value;
        set => _minimumBinding.Value = value;
    }

    public double? Maximum
    {
        get => _maximumBinding.Value;
        set => _maximumBinding.Value = value;
    }
}
