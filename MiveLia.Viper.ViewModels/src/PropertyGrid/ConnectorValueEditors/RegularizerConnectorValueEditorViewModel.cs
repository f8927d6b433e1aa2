/*
 * Edits a Regularizer connector value as two separate numbers, L1 and L2. Each number is projected
 * from the same value stream. Each number is written back with its own message, so changing one
 * never sends the other.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class RegularizerConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    public RegularizerConnectorValueEditorViewModel(
        ConnectorId connectorId,
        IObservable<Regularizer> value,
        Action<Message> dispatch)
        : base(ParameterValueType.Regularizer)
    {
        // L1 reads the L1 field of each emitted Regularizer. A write dispatches only the new L1
        // for this connector.
        _l1Binding = CreateTwoWayBinding(
            value.Select(v => v.L1),
            v => dispatch(new Message.SetConnectorRegularizerL1Value(connectorId, v)),
            nameof(L1));
        
        // L2 mirrors L1: it is projected from the same stream, with its own dispatch message.
        _l2Binding = CreateTwoWayBinding(
            value.Select(v => v.L2),
            v => dispatch(new Message.SetConnectorRegularizerL2Value(connectorId, v)),
            nameof(L2));
    }

    public double L1
    {
        get => _l1Binding.Value;
        set => _l1Binding.Value = value;
    }
    
    public double L2
    {
        get => _l2Binding.Value;
        set => _l2Binding.Value = value;
    }

    private readonly IReactiveTwoWayBinding<double> _l1Binding;
    private readonly IReactiveTwoWayBinding<double> _l2Binding;
}
