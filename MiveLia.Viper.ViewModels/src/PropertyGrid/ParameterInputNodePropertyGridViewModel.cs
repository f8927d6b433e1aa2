/*
 * Shows a parameter input node in a property grid, on top of the base node grid view model. The
 * constructor derives one binding per property from the single node stream, and each getter reads
 * that binding's current value. Edits to Description go out as a message through the dispatch
 * callback rather than changing the node directly. The output connector and value contract get
 * editor view models that are built from the node stream. GetSortOrder ranks the properties for
 * display.
 */
namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    using System;
    using System.ComponentModel;
    using System.Reactive.Linq;
    using GalnoZo.Embryo.Core;
    using GalnoZo.Embryo.ReactiveUI;
    using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
    using Drarelix.Viper.Core;
    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;
    using MiveLia.Modules.PropertiesTool.Api;
    using MiveLia.Viper.ViewModels.Graph.Nodes;
    using MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

    public class ParameterInputNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        private readonly IReactiveOneWayBinding<string> unitName;
        private readonly IReactiveOneWayBinding<string> unitDescription;
        private readonly IReactiveTwoWayBinding<string> description;
        private readonly IReactiveOneWayBinding<OutputConnectorPropertyEditorViewModel> output;
        private readonly IReactiveOneWayBinding<ParameterValueContractPropertyEditorViewModel> contract;

        public ParameterInputNodePropertyGridViewModel(
            PropertyGridKey.Node key,
            IObservable<ParameterInput> node,
            IObservable<bool> isReadOnly,
            IObservable<bool> isConnected,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch)
            : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {
            // Both unit values are read-only here and follow the node stream; the base class uses
            // the property name to tie each binding to its property.
            this.unitName = this.CreateOneWayBinding(node.Select(n => n.UnitName), nameof(this.UnitName));
            this.unitDescription = this.CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(this.UnitDescription));
            // Reads come from the external input's description. A write sends a
            // SetParameterInputNodeDescription message keyed by the node id, so the displayed
            // value only changes once the node stream emits the updated node.
            this.description = this.CreateTwoWayBinding(
                node.Select(n => n.ExternalInput.Description),
                v => dispatch(new Message.SetParameterInputNodeDescription(key.NodeId, v)),
                nameof(this.Description));
            // The factory builds a connector editor for an output parameter id, and the predicate
            // checks whether an existing editor already stands for a given id. The editor always
            // gets true as its first flag, gets the shared isConnected stream, and gets its own
            // stream of the node's Output.
            this.output = this.CreateOneWayAsViewModelBinding(
                node.Select(n => n.Output.Id),
                parameterId => new OutputConnectorPropertyEditorViewModel(
                    new ConnectorId(key.NodeId, parameterId),
                    Observable.Return(true),
                    isConnected,
                    node.Select(n => n.Output)),
                (vm, parameterId) => vm.Id.ParameterId == parameterId,
                nameof(this.Output));
            // This stream is kept apart because every typed editor below subscribes to it, not
            // only the binding's value-type key.
            var contract = node.Select(n => n.ExternalInput.ValueContract);
            // The editor is chosen by value type. For example, Integer gives an integer editor
            // whose stream casts each contract to ParameterValueContract.Integer and drops values
            // that are not of that type. Any unlisted type gets the base editor, which receives no
            // node id or dispatch. The predicate keeps the editor only while its ValueType equals
            // the new type.
            this.contract = this.CreateOneWayAsViewModelBinding(
                contract.Select(c => c.ValueType),
                t => t switch
                {
                    ParameterValueType.Boolean => new BooleanValueContractPropertyEditorViewModel(key.NodeId, contract.SelectNotNull(c => c as ParameterValueContract.Boolean), isReadOnly, dispatch),
                    ParameterValueType.Integer => new IntegerValueContractPropertyEditorViewModel(key.NodeId, contract.SelectNotNull(c => c as ParameterValueContract.Integer), isReadOnly, dispatch),
                    ParameterValueType.Real => new RealValueContractPropertyEditorViewModel(key.NodeId, contract.SelectNotNull(c => c as ParameterValueContract.Real), isReadOnly, dispatch),
                    ParameterValueType.Shape => new ShapeValueContractPropertyEditorViewModel(key.NodeId, contract.SelectNotNull(c => c as ParameterValueContract.Shape), isReadOnly, dispatch),
                    ParameterValueType.String => new StringValueContractPropertyEditorViewModel(key.NodeId, contract.SelectNotNull(c => c as ParameterValueContract.String), isReadOnly, dispatch),
                    _ => new ParameterValueContractPropertyEditorViewModel(t, isReadOnly),
                },
                (vm, t) => vm.ValueType == t,
                nameof(this.Contract));
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => this.unitName.Value;

        [Category("Unit")]
        [DisplayName("Unit Description")]
        public string UnitDescription => this.unitDescription.Value;

        [Category("Node")]
        [DisplayName("Description")]
        public string Description
        {
            get => this.description.Value;
            set => this.description.Value = value;
        }

        [Category("Node")]
        public OutputConnectorPropertyEditorViewModel Output => this.output.Value;

        [Category("Value")]
        [TypeConverter(typeof(CollectionObjectTypeConverter))]
        public ParameterValueContractPropertyEditorViewModel Contract => this.contract.Value;

        /// <summary>
        /// Listed names get fixed ranks from 1 to 6. Every other name, including Output, gets 100.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(this.UnitName) => 1,
                nameof(this.UnitDescription) => 2,
                nameof(this.IsNodeEnabled) => 3,
                nameof(this.NodeUserName) => 4,
                nameof(this.Description) => 5,
                nameof(this.Contract) => 6,
                _ => 100,
            };
        }
    }

}
