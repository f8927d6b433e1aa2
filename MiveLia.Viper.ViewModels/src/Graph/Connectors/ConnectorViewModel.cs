/*
 * Connector view models expose a graph connector's live state to the graph view. Each property
 * reads the latest value of a one-way binding that the constructor builds from an observable
 * stream. The abstract base holds what inputs and outputs share: the identity, the connection
 * state and the value type. The two subclasses add their own bound values and fix the direction a
 * connection leaves the connector. Each constructor hands a stream to CreateOneWayBinding together
 * with the matching property name, and the getters return only the binding's current Value.
 */
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.Graph.Connectors {

    public abstract class ConnectorViewModel : ReactiveViewModel, IConnectorViewModel {

        private readonly IReactiveOneWayBinding<bool> _isConnectedBinding;
        /// <summary>
        /// Subclasses feed this from their parameter stream, so the value type follows each new
        /// parameter that arrives; ConnectHandler compares it between both ends before it allows a
        /// connection.
        /// </summary>
        private readonly IReactiveOneWayBinding<ParameterValueType> _valueType;

        public abstract Vector Direction { get; }

        protected ConnectorViewModel(ConnectorId id, IObservable<bool> isConnected, IObservable<ParameterValueType> valueType) : base() {
            this.Id=id;
            // ConnectorKey holds the same ConnectorId as Id, typed as object.
            this.ConnectorKey = id;

            _isConnectedBinding = CreateOneWayBinding(isConnected, nameof(IsConnected));
            _valueType = CreateOneWayBinding(valueType, nameof(ValueType));
        }

        public ConnectorId Id {
            get;
        }

        public object ConnectorKey {get;}

        public bool IsConnected {
            get {
                return _isConnectedBinding.Value;
            }
        }

        public ParameterValueType ValueType {
            get {
                return this._valueType.Value;
            }
        }
    }

    public class InputConnectorViewModel : ConnectorViewModel {
        
        private readonly IReactiveOneWayBinding<string> _displayNameBinding;
        private readonly IReactiveOneWayBinding<bool> _isVisibleBinding;
        private readonly IReactiveOneWayBinding<bool> _isNonDefaultValueBinding;
        private readonly IReactiveOneWayBinding<object> _valueBinding;
        /// <summary>
        /// Holds the Id of the connector feeding this input, or null; ConnectHandler compares it
        /// with the other end to reject a connection that already exists.
        /// </summary>
        private readonly IReactiveOneWayBinding<ConnectorId?> _sourceConnector;
        private readonly IReactiveOneWayBinding<bool> _isValidBinding;

        public InputConnectorViewModel(
                ConnectorId id, 
                IObservable<InputParameter> parameter, 
                IObservable<bool> isConnected, 
                IObservable<bool> isValid, 
                IObservable<ConnectorId?> sourceConnectorId, 
                IObservable<bool> isNonDefaultValue, 
                IObservable<object> value,
                IObservable<bool> isVisible) 
            : base(id, isConnected, parameter.Select(p => p.ValueType)) {

            // Uses the parameter's DisplayName when it is set, otherwise its Id.Name run through
            // CapitalizeReplaceUnderscore; each new parameter on the stream updates the name.
            _displayNameBinding = CreateOneWayBinding(parameter.Select(p => p.DisplayName ?? p.Id.Name.CapitalizeReplaceUnderscore()), nameof(DisplayName));
            _isVisibleBinding = CreateOneWayBinding(isVisible, nameof(IsVisible));
            _isNonDefaultValueBinding = CreateOneWayBinding(isNonDefaultValue, nameof(IsNonDefaultValue));
            _valueBinding = CreateOneWayBinding(value, nameof(Value));
            _sourceConnector = CreateOneWayBinding(sourceConnectorId, nameof(SourceConnectorId));
            _isValidBinding = CreateOneWayBinding(isValid, nameof(IsValid));
        }

        public string DisplayName {
            get {
                return this._displayNameBinding.Value;
            }
        }

        public bool IsVisible {
            get {
                return this._isVisibleBinding.Value;
            }
        }

        public bool IsNonDefaultValue {
            get {
                return this._isNonDefaultValueBinding.Value;
            }
        }

        public object Value {
            get {
                return this._valueBinding.Value;
            }
        }

        public ConnectorId? SourceConnectorId {
            get {
                return this._sourceConnector.Value;
            }
        }

        public bool IsValid {
            get {
                return this._isValidBinding.Value;
            }
        }

        /// <summary>
        /// Inputs point along negative x and outputs along positive x, so connections enter and
        /// leave a node on opposite sides.
        /// </summary>
        public override Vector Direction => new Vector(-1, 0);
    }

    public class OutputConnectorViewModel : ConnectorViewModel {
        
        private readonly IReactiveOneWayBinding<string> _displayNameBinding;
        private readonly IReactiveOneWayBinding<bool> _isValidBinding;

        public OutputConnectorViewModel(ConnectorId id, IObservable<OutputParameter> parameter, IObservable<bool> isConnected, IObservable<bool> isValid) 
            :base(id, isConnected, parameter.Select(p => p.ValueType)) {
            
            _displayNameBinding = CreateOneWayBinding(parameter.Select(p => p.DisplayName ?? p.Id.Name.CapitalizeReplaceUnderscore()), nameof(DisplayName));
            _isValidBinding = CreateOneWayBinding(isValid, nameof(IsValid));
        }

        public string DisplayName {
            get {
                return _displayNameBinding.Value;
            }
        }

        public bool IsValid {
            get {
                return _isValidBinding.Value;
            }
        }

        public override Vector Direction => new Vector(1, 0);
    }
}
