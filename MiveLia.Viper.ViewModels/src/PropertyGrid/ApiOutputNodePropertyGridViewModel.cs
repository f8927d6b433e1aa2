/*
 * Shows an API output node in a property grid. Unit name and description are read-only projections
 * of the observable node stream. Description and parameter name are two-way bindings whose edits
 * dispatch messages carrying the node id. Unlike the input node there is no validation or
 * data-error interface, and GetSortOrder uses the same ranking.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper.Core;
using static Drarelix.Viper.Model.Node;
using MiveLia.Modules.PropertiesTool.Api;
using Drarelix.Viper.Model;
using GalnoZo.Embryo.ReactiveUI;


namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class ApiOutputNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        private readonly IReactiveOneWayBinding<string> _unitNameBinding;
        private readonly IReactiveOneWayBinding<string> _unitDescriptionBinding;
        private readonly IReactiveTwoWayBinding<string> _descriptionBinding;
        private readonly IReactiveTwoWayBinding<string> _parameterNameBinding;

        public ApiOutputNodePropertyGridViewModel(
            PropertyGridKey.Node key,
            IObservable<ApiOutput> node,
            IObservable<bool> isReadOnly,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch) : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {

            // One-way: unit name and description are displayed but no message exists to change
            // them.
            this._unitNameBinding = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
            this._unitDescriptionBinding = CreateOneWayBinding(node.Select(n => n.UnitDescription), nameof(UnitDescription));
            this._descriptionBinding = CreateTwoWayBinding(
                node.Select(n => n.Description),
                v => dispatch(new Message.SetApiOutputNodeDescription(key.NodeId, v)),
                nameof(Description));
            // Reads SourceParameterName from the node and writes edits back with
            // SetApiOutputNodeParameterName.
            this._parameterNameBinding = CreateTwoWayBinding(
                node.Select(n => n.SourceParameterName),
                v => dispatch(new Message.SetApiOutputNodeParameterName(key.NodeId, v)),
                nameof(ParameterName));
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => this._unitNameBinding.Value;

        [Category("Unit")]
        [DisplayName("Unit Description")]
        public string UnitDescription => this._unitDescriptionBinding.Value;

        [Category("Node")]
        [DisplayName("Description")]
        public string Description
        {
            get => this._descriptionBinding.Value;
            set => this._descriptionBinding.Value = value;
        }


        [Category("Node")]
        [DisplayName("Parameter Name")]
        [Description("Name of parameter in source code")]
        public string ParameterName
        {
            get => this._parameterNameBinding.Value;
            set => this._parameterNameBinding.Value = value;
        }

        /// <summary>
        /// Unit name 1, unit description 2, enabled flag 3, user name 4, description 5;
        /// ParameterName and every other property share 100.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(UnitDescription) => 2,
                nameof(IsNodeEnabled) => 3,
                nameof(NodeUserName) => 4,
                nameof(Description) => 5,
                _ => 100
            };
        }
    }
}
