/*
 * Presents one output connector in the property grid. It shows the name, description and value
 * type read from the output parameter stream, plus an override flag, a command to clear the
 * override and a nested editor for the connector's value. Connector id, read-only and connected
 * state go to the base class, and everything else is bound here. The value editor comes from the
 * supplied factory. Clearing an override is requested by dispatching a message rather than by
 * changing local state.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class EditableOutputConnectorPropertyEditorViewModel
    : ConnectorPropertyEditorViewModel
{
    public EditableOutputConnectorPropertyEditorViewModel(
        ConnectorId id,
        IObservable<bool> isReadOnly,
        IObservable<bool> isConnected,
        IObservable<OutputParameter> outputParameter,
        IObservable<bool> hasOverride,
        Func<OutputParameter, ConnectorValueEditorViewModel> createConnectorValueEditor,
        Action<Message> dispatch)
        : base(id, isReadOnly, isConnected)
    {
        // A null DisplayName falls back to the id's Name, so a parameter without a display name
        // still shows its identifier.
        _displayNameBinding = CreateOneWayBinding(outputParameter.Select(p => p.DisplayName ?? p.Id.Name), nameof(DisplayName));
        _descriptionBinding = CreateOneWayBinding(outputParameter.Select(p => p.Description), nameof(Description));
        _valueTypeBinding = CreateOneWayBinding(outputParameter.Select(p => p.ValueType), nameof(ValueType));
        _hasOverrideBinding = CreateOneWayBinding(hasOverride, nameof(HasOverride));
        // The command only dispatches ClearConnectorValueOverride for this connector id.
        // HasOverride follows the hasOverride stream, not this command.
        ClearOverride = BindCommand(() => dispatch.Invoke(new Message.ClearConnectorValueOverride(id)));
        // The matcher compares an editor's ValueType with the incoming parameter's, so a change of
        // value type is what makes the pair fail to match.
        _connectorValueEditorBinding = CreateOneWayAsViewModelBinding(
            outputParameter,
            createConnectorValueEditor,
            (vm, p) => vm.ValueType == p.ValueType,
            nameof(ConnectorValueEditor));
    }

    public override string DisplayName => _displayNameBinding.Value;
    public override string Description => _descriptionBinding.Value;
    public override ParameterValueType ValueType => _valueTypeBinding.Value;
    public bool HasOverride => _hasOverrideBinding.Value;
    public ICommand ClearOverride { get; }
    public ConnectorValueEditorViewModel ConnectorValueEditor => _connectorValueEditorBinding.Value;

    private readonly IReactiveOneWayBinding<string> _displayNameBinding;
    private readonly IReactiveOneWayBinding<string> _descriptionBinding;
    private readonly IReactiveOneWayBinding<ParameterValueType> _valueTypeBinding;
    private readonly IReactiveOneWayBinding<bool> _hasOverrideBinding;
    /// <summary>
    /// Holds the current value editor, which backs the ConnectorValueEditor property.
    /// </summary>
    private readonly IReactiveOneWayBinding<ConnectorValueEditorViewModel> _connectorValueEditorBinding;
}
