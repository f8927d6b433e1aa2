/*
 * Edits a Shape connector value, optionally picked from offered shapes. Assigning Value dispatches
 * SetConnectorShapeValue for this connector, and the shown value follows the value stream. The
 * nullable options stream controls whether choices are offered and which ones.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class ShapeConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    public ShapeConnectorValueEditorViewModel(
        ConnectorId connectorId,
        IObservable<Shape> value,
        IObservable<ValueOptions<Shape>?> options,
        Action<Message> dispatch)
        : base(ParameterValueType.Shape)
    {
        _valueBinding = CreateTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorShapeValue(connectorId, v)),
            nameof(Value));

        // HasOptions tracks whether the latest options object is non-null.
        _hasOptions = CreateOneWayBinding(options.Select(o => o != null), nameof(HasOptions));
        // A null options object, or a null list inside one, is not bound. Options keeps its last
        // list, and consumers should check HasOptions first.
        _options = CreateOneWayBinding<IEnumerable<ValueOption<Shape>>>(options.SelectNotNull(o => o?.Options), nameof(Options));
    }

    public Shape Value
    {
        get => _valueBinding.Value;
        set => _valueBinding.Value = value;
    }

    public bool HasOptions => _hasOptions.Value;
    public IEnumerable<ValueOption<Shape>> Options => _options.Value;

    private readonly IReactiveTwoWayBinding<Shape> _valueBinding;
    private readonly IReactiveOneWayBinding<bool> _hasOptions;
    private readonly IReactiveOneWayBinding<IEnumerable<ValueOption<Shape>>> _options;
}
