/*
 * Edits a connector's boolean value. Value mirrors the incoming stream, and a set from the view
 * dispatches SetConnectorBoolValue with the connector id and the new value.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class BooleanConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    private readonly IReactiveTwoWayBinding<bool> _valueBinding;

    public BooleanConnectorValueEditorViewModel(ConnectorId connectorId, IObservable<bool> value, Action<Message> dispatch) : base(ParameterValueType.Boolean)
    {
        _valueBinding = CreateTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorBoolValue(connectorId, v)),
            nameof(Value)
        );
    }

    public bool Value
    {
        get => _valueBinding.Value;
        // The setter only hands the value to the binding, and the binding's callback sends the
        // message.
        set => _valueBinding.Value = value;
    }
}
