/*
 * Shows a parameter output node in a property grid and mirrors the parameter input grid. The
 * constructor builds bindings over the node stream, and each getter reads the current value of its
 * binding. A Description edit is dispatched as a SetParameterOutputNodeDescription message. The
 * node's Input connector is shown with the same connector editor type that the input node uses for
 * its output.
 */
namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    using System;
    using System.ComponentModel;
    using System.Reactive.Linq;
    using GalnoZo.Embryo.ReactiveUI;
    using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
    using Drarelix.Viper.Core;
    using Drarelix.Viper.Model;
    using static Drarelix.Viper.Model.Node;
    using MiveLia.Modules.PropertiesTool.Api;
    using MiveLia.Viper.ViewModels.Graph.Nodes;

    public class ParameterOutputNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        private readonly IReactiveOneWayBinding<string> unitName;
        private readonly IReactiveOneWayBinding<string> unitDescription;
        private readonly IReactiveTwoWayBinding<string> description;
        private readonly IReactiveOneWayBinding<OutputConnectorPropertyEditorViewModel> input;

        public ParameterOutputNodePropertyGridViewModel(
            PropertyGridKey.Node key,
            IObservable<ParameterOutput> node,
            IObservable<bool> isReadOnly,
            IObservable<bool> isConnected,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch)
            : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {
            this.unitName = this.CreateOneWayBinding(node.Select(n => n.UnitName), nameof(this.UnitName));
            this.unitDescription = this.CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(this.UnitDescription));
            // The value shown comes from the external output's description, and a write is sent as
            // a message keyed by the node id instead of being stored locally.
            this.description = this.CreateTwoWayBinding(
                node.Select(n => n.ExternalOutput.Description),
                v => dispatch(new Message.SetParameterOutputNodeDescription(key.NodeId, v)),
                nameof(this.Description));
            // A connector editor is built for each input parameter id and is matched by
            // ParameterId. Its parameter stream copies the Input's id, display name, description
            // and value type into a new OutputParameter, so the output-connector editor can
            // display an input.
            this.input = this.CreateOneWayAsViewModelBinding(
                node.Select(n => n.Input.Id),
                parameterId => new OutputConnectorPropertyEditorViewModel(
                    new ConnectorId(key.NodeId, parameterId),
                    Observable.Return(true),
                    isConnected,
                    node.Select(n => new OutputParameter(n.Input.Id, n.Input.DisplayName, n.Input.Description, n.Input.ValueType))),
                (vm, parameterId) => vm.Id.ParameterId == parameterId,
                nameof(this.Input));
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
        public OutputConnectorPropertyEditorViewModel Input => this.input.Value;

        /// <summary>
        /// UnitName through Description get ranks 1 to 5. Input, Contract-like extras and any other
        /// name get 100.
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
                _ => 100,
            };
        }
    }
}
