/*
 * Presents one input connector in the property grid. Its name, description and value type come
 * from the input parameter stream, and the override flag comes from its own stream. A value editor
 * is built from the parameter by the injected factory. ClearOverride sends
 * ClearConnectorValueOverride for this connector's id through dispatch.
 */
using System;
using System.Reactive.Linq;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;
using GalnoZo.Embryo.ReactiveUI;
using Prism.Commands;
using PropertiesToolModels = MiveLia.Modules.PropertiesTool.Api;
using Prism.Events;
using System.Windows.Input;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class InputConnectorPropertyEditorViewModel : ConnectorPropertyEditorViewModel
    {
        readonly IReactiveOneWayBinding<string> name;
        readonly IReactiveOneWayBinding<string> description;
        readonly IReactiveOneWayBinding<ParameterValueType> valueType;
        readonly IReactiveOneWayBinding<bool> hasOverride;
        readonly IReactiveOneWayBinding<ConnectorValueEditorViewModel> connectorValueEditor;

        public InputConnectorPropertyEditorViewModel(
            ConnectorId id,
            IObservable<bool> isReadOnly,
            IObservable<bool> isConnected,
            IObservable<InputParameter> inputParameter,
            IObservable<bool> hasOverride,
            Func<InputParameter, ConnectorValueEditorViewModel> createConnectorValueEditor,
            Action<Message> dispatch) : base(id, isReadOnly, isConnected)
        {
            // A null DisplayName falls back to the parameter id's Name passed through
            // CapitalizeReplaceUnderscore.
            name = CreateOneWayBinding(inputParameter.Select(p => p.DisplayName ?? p.Id.Name.CapitalizeReplaceUnderscore()), nameof(DisplayName));
            description = CreateOneWayBinding(inputParameter.Select(p => p.Description), nameof(Description));
            valueType = CreateOneWayBinding(inputParameter.Select(p => p.ValueType), nameof(ValueType));
            this.hasOverride = CreateOneWayBinding(hasOverride, nameof(HasOverride));
            // The id is the one captured from the constructor, not one read from the parameter
            // stream.
            ClearOverride = BindCommand(() => dispatch(new Message.ClearConnectorValueOverride(id)));
            // The predicate matches an existing editor to a new parameter by ValueType. This sets
            // a parameter update that keeps its value type apart from one that changes type and
            // needs an editor from createConnectorValueEditor.
            connectorValueEditor = CreateOneWayAsViewModelBinding(inputParameter, createConnectorValueEditor, (vm, p) => vm.ValueType == p.ValueType, nameof(ConnectorValueEditor));
        }

        public override string DisplayName => name.Value;
        public override string Description => description.Value;
        public override ParameterValueType ValueType => valueType.Value;
        public bool HasOverride => hasOverride.Value;
        public ICommand ClearOverride { get; }

        public ConnectorValueEditorViewModel ConnectorValueEditor => connectorValueEditor.Value;
    }
}
