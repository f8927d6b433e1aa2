/*
 * Base for connector editors in the property grid. It holds the connector id and copies the
 * read-only and connected flags from their streams. Subclasses supply the display name,
 * description and value type.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model;
using System;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public abstract class ConnectorPropertyEditorViewModel : ReactiveViewModel, IHasDisplayName, IHasDescription
{
    protected ConnectorPropertyEditorViewModel(ConnectorId id, IObservable<bool> isReadOnly, IObservable<bool> isConnected)
        : base(null)
    {
        // Id never changes after construction, so owning grids can match editors by it.
        Id = id;
        _isReadOnly = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
        _isConnected = CreateOneWayBinding(isConnected, nameof(IsConnected));
    }

    public abstract string DisplayName { get; }
    public abstract string Description { get; }
    public ConnectorId Id { get; }
    public bool IsReadOnly => _isReadOnly.Value;
    public bool IsConnected => _isConnected.Value;
    public abstract ParameterValueType ValueType { get; }

    readonly IReactiveOneWayBinding<bool> _isReadOnly;
    readonly IReactiveOneWayBinding<bool> _isConnected;
}
