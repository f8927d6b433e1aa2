using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

/// <summary>
/// Edits a real-number (double) connector value, optionally restricted to offered choices. Writes
/// to Value become SetConnectorDoubleValue messages for this connector, and reads come from the
/// value stream. HasOptions and Options are both derived from the one nullable options stream.
/// </summary>
public class RealConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    public RealConnectorValueEditorViewModel(
        ConnectorId connectorId,
        IObservable<double> value,
        IObservable<ValueOptions<double>?> options,
        Action<Message> dispatch)
        : base(ParameterValueType.Real)
    {
        _valueBinding = CreateTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorDoubleValue(connectorId, v)),
            nameof(Value));

        // HasOptions turns false whenever the options stream emits null, meaning no fixed choices.
        _hasOptions = CreateOneWayBinding(options.Select(o => o != null), nameof(HasOptions));
        // A null options object, or a null list inside one, is filtered out rather than bound.
        // After options go null, Options therefore still holds the previous list.
        _options = CreateOneWayBinding<IEnumerable<ValueOption<double>>>(options.SelectNotNull(o => o?.Options), nameof(Options));
    }

    public double Value
    {
        get => _valueBinding.Value;
        set => _valueBinding.Value = value;
    }

    public bool HasOptions => _hasOptions.Value;
    public IEnumerable<ValueOption<double>> Options => _options.Value;

    private readonly IReactiveTwoWayBinding<double> _valueBinding;
    private readonly IReactiveOneWayBinding<bool> _hasOptions;
    private readonly IReactiveOneWayBinding<IEnumerable<ValueOption<double>>> _options;
}
