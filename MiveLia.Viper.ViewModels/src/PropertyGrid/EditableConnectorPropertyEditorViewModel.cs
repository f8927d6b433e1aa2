/*
 * Edits the name and value type of one user-editable connector on a node, and reports duplicate
 * names to the UI through INotifyDataErrorInfo. Read-only state, connection state, name and type
 * all arrive as observables. Edits are not stored here: each one is dispatched as a message
 * carrying the node id and this connector's ParameterId. The name is checked against the node's
 * current parameter ids, and the interface members forward to the view model's own error tracking.
 */
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System.Collections.Immutable;
using System.ComponentModel;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class EditableConnectorPropertyEditorViewModel
    : ReactiveViewModel,
    INotifyDataErrorInfo
{
    public EditableConnectorPropertyEditorViewModel(ParameterId id, NodeId nodeId, IObservable<string> name, IObservable<IImmutableList<ParameterId>> allParameterIds, IObservable<ParameterValueType> valueType, IObservable<bool> isReadOnly, IObservable<bool> isConnected, Action<Message> dispatch)
        : base(null)
    {
        Id = id;
        _isReadOnlyBinding = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
        _isConnectedBinding = CreateOneWayBinding(isConnected, nameof(IsConnected));
        // The validator gets the latest parameter id list together with the candidate name. A new
        // name is sent as SetEditableConnectorName.
        _displayNameBinding = CreateValidatedTwoWayBinding(name, allParameterIds, GetDisplayNameErrors, v => dispatch.Invoke(new Message.SetEditableConnectorName(nodeId, id, v)), nameof(DisplayName));
        _valueTypeBinding = CreateTwoWayBinding(valueType, v => dispatch.Invoke(new Message.SetEditableConnectorValueType(nodeId, id, v)), nameof(ValueType));
        // Offers every value of ParameterValueType, with no filtering by connector.
        ValidTypes = Enum.GetValues<ParameterValueType>();
    }

    public ParameterId Id { get; }
    public bool IsReadOnly => _isReadOnlyBinding.Value;
    public bool IsConnected => _isConnectedBinding.Value;
    public string DisplayName { get => _displayNameBinding.Value; set => _displayNameBinding.Value = value; }
    public ParameterValueType ValueType { get => _valueTypeBinding.Value; set => _valueTypeBinding.Value = value; }
    public IEnumerable<ParameterValueType> ValidTypes { get; }

    private IEnumerable<string> GetDisplayNameErrors(IImmutableList<ParameterId> allParameterIds, string value)
    {
        // Only other connectors count. With ids A and B both named "x", editing B to "x" yields
        // one error from A, while B's own entry is skipped, so a connector never clashes with
        // itself. A null list yields no errors.
        if (allParameterIds != null && allParameterIds.Any(id => id != Id && id.Name == value))
        {
            yield return "Duplicate connector name!";
        }
    }

    #region INotifyDataErrorInfo

    /// <summary>
    /// These explicit implementations forward to the HasErrors, ErrorsChanged and GetErrors members
    /// of the same names.
    /// </summary>
    bool INotifyDataErrorInfo.HasErrors => HasErrors;
    event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged { add => ErrorsChanged += value; remove => ErrorsChanged -= value; }
    System.Collections.IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);

    #endregion INotifyDataErrorInfo

    private readonly IReactiveTwoWayBinding<string> _displayNameBinding;
    private readonly IReactiveOneWayBinding<bool> _isReadOnlyBinding;
    private readonly IReactiveOneWayBinding<bool> _isConnectedBinding;
    private readonly IReactiveTwoWayBinding<ParameterValueType> _valueTypeBinding;
}
