/*
 * Edits an integer connector value and can offer a list of allowed choices. Setting Value
 * dispatches SetConnectorIntValue for this connector, while reads come from the value stream. The
 * optional options stream drives two properties. HasOptions is true while the latest options are
 * non-null. Options holds the choice list.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class IntegerConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    public IntegerConnectorValueEditorViewModel(
        ConnectorId connectorId,
        IObservable<int> value,
        IObservable<ValueOptions<int>?> options,
        Action<Message> dispatch)
        : base(ParameterValueType.Integer)
    {
        _valueBinding = CreateTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorIntValue(connectorId, v)),
            nameof(Value));

        // Null options mean a free-entry value. For example, emitting options then null turns
        // HasOptions from true to false.
        _hasOptions = CreateOneWayBinding(options.Select(o => o != null), nameof(HasOptions));
        // Null results are skipped, so when options become null, Options keeps the last non-null
        // list and HasOptions alone signals the change.
        _options = CreateOneWayBinding<IEnumerable<ValueOption<int>>>(options.SelectNotNull(o => o?.Options), nameof(Options));
    }

    public int Value
    {
        get => _valueBinding.Value;
        set => _valueBinding.Value = value;
    }

    public bool HasOptions => _hasOptions.Value;
    public IEnumerable<ValueOption<int>> Options => _options.Value;

    private readonly IReactiveTwoWayBinding<int> _valueBinding;
    private readonly IReactiveOneWayBinding<bool> _hasOptions;
    private readonly IReactiveOneWayBinding<IEnumerable<ValueOption<int>>> _options;
}
