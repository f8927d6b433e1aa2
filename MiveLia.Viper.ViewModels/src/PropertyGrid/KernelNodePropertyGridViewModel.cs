/*
 * Shows a kernel node in the property grid with a read-only unit name and an editable resource
 * name, both read from the node stream. An edited resource name is sent through dispatch as
 * SetKernelNodeResourceName with the node's Id.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Prism.Commands;
using Drarelix.Viper.Core;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class KernelNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        readonly IReactiveOneWayBinding<string> unit;
        readonly IReactiveTwoWayBinding<string> resource;

        public KernelNodePropertyGridViewModel(PropertyGridKey.Node key,
            IObservable<Kernel> node,
            IObservable<bool> isReadOnly,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch) : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {
            unit = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
            // The message uses Id rather than key.NodeId. Edits are not stored locally but go out
            // through dispatch.
            resource = CreateTwoWayBinding(node.Select(n => n.ResourceName), v => dispatch(new Message.SetKernelNodeResourceName(Id, v)), nameof(ResourceName));
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => unit.Value;

        [Category("Node")]
        [DisplayName("Resource Name")]
        [Description("Name of resource in storage file (HDF5)")]
        public string ResourceName
        {
            get => resource.Value;
            set => resource.Value = value;
        }

        /// <summary>
        /// UnitName, IsNodeEnabled, NodeUserName and ResourceName take positions 1 to 4. Anything
        /// else gets 100 and follows them.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(IsNodeEnabled) => 2,
                nameof(NodeUserName) => 3,
                nameof(ResourceName) => 4,
                _ => 100,
            };
        }
    }
}
