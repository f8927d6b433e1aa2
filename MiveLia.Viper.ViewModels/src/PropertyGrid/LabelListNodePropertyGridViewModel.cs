/*
 * Shows a label list node in the property grid. Beyond what the base node grid provides, it adds
 * only the unit name, which is read from the node stream and never written back.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyEditors;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using System.ComponentModel.DataAnnotations;
using GalnoZo.Embryo.ReactiveUI;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    public class LabelListNodePropertyGridViewModel : NodePropertyGridViewModel
    {
        readonly IReactiveOneWayBinding<string> unit;

        public LabelListNodePropertyGridViewModel(PropertyGridKey.Node key,
            IObservable<LabelList> node,
            IObservable<bool> isReadOnly,
            Func<NodeViewModel> createNodeViewModel,
            Action<Message> dispatch) : base(key, node, isReadOnly, createNodeViewModel, dispatch)
        {
            // The binding is one-way and gets no dispatch callback, so the unit name cannot be
            // edited here.
            unit = CreateOneWayBinding(node.Select(n => n.UnitName), nameof(UnitName));
        }

        [Category("Unit")]
        [DisplayName("Unit Name")]
        public string UnitName => unit.Value;

        /// <summary>
        /// UnitName sorts first, then IsNodeEnabled and NodeUserName. Every other property shares
        /// 100, so each lands after those three, ordered among themselves however the grid breaks
        /// ties.
        /// </summary>
        protected override int GetSortOrder(IExtendedPropertyModel model)
        {
            return model.Name switch
            {
                nameof(UnitName) => 1,
                nameof(IsNodeEnabled) => 2,
                nameof(NodeUserName) => 3,
                _ => 100,
            };
        }
    }
}
