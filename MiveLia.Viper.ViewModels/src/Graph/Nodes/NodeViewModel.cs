/*
 * Serves as the base for every node view model in the graph. It turns a stream of node context
 * into read-only properties and builds the node's context menu. The constructor binds position,
 * selection, enablement, user name, display name and notification to that stream, and subclasses
 * add their own bindings for connectors or editable values. User actions never change the model
 * directly: menu commands pass messages to the dispatch callback, and most of those messages act
 * on all selected nodes rather than only this one.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;
using GalnoZo.Embryo.Core;
using Brirotra.GraphView.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Menu;
using Point = Brirotra.GraphView.Api.Point;

namespace MiveLia.Viper.ViewModels.Graph.Nodes {
    /// <summary>
    /// Implements the graph view's node and selectable contracts, serving each property value from
    /// a binding created in the constructor.
    /// </summary>
    public abstract class NodeViewModel : GalnoZo.Embryo.ReactiveUI.ReactiveViewModel, INodeViewModel, System.ComponentModel.INotifyPropertyChanged, ISelectable {
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<Point> position;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<bool> isSelected;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<bool> isEnabled;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<string> userName;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<string> displayName;
        private readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<NodeNotification?> notification;

        protected NodeViewModel(NodeId id, IObservable<NodeContext> nodeContext, Action<Message> dispatch)
            : base(null) {
            Id = id;
            // Only the position uses SelectDistinct instead of Select. The model point is
            // converted to the graph view's Point type, so model position 10,20 becomes Point(10,
            // 20).
            position = CreateOneWayBinding(nodeContext.SelectDistinct((NodeContext c) => c.Node.Info.Position).Select((Drarelix.Viper.Model.Point p) => new Point(p.X, p.Y)), "Position");
            isSelected = CreateOneWayBinding(nodeContext.Select((NodeContext c) => c.IsSelected), "IsSelected");
            isEnabled = CreateOneWayBinding(nodeContext.Select((NodeContext c) => c.Node.Info.IsEnabled), "IsEnabled");
            userName = CreateOneWayBinding(nodeContext.Select((NodeContext c) => c.Node.Info.UserName), "UserName");
            displayName = CreateOneWayBinding(nodeContext.Select((NodeContext c) => c.UnitDisplayName), "DisplayName");
            notification = CreateOneWayBinding(nodeContext.Select((NodeContext c) => c.Notification), "Notification");
            // Each command item pairs a label and an action with an observable from the context
            // that gates the item, and menu item view models are created through
            // AddChildViewModel. Cut, Copy and Paste instead take the platform's routed
            // ApplicationCommands, along with icon and shortcut text, and have no observable.
            ContextMenuItems = new MenuBuilder(AddChildViewModel<MenuItemViewModelBase>).AddCommandItem("Show Connectors", delegate {
                dispatch(new Message.OverrideSelectedNodesConnectorVisibility(true));
            }, nodeContext.Select((NodeContext c) => c.CanShowConnectors)).AddCommandItem("Hide Connectors", delegate {
                dispatch(new Message.OverrideSelectedNodesConnectorVisibility(false));
            }, nodeContext.Select((NodeContext c) => c.CanHideConnectors)).AddSeparator().AddCommandItem("Enable", delegate {
                dispatch(new Message.SetSelectedNodesIsEnabled(true));
            }, nodeContext.Select((NodeContext c) => c.CanEnableNodes)).AddCommandItem("Disable", delegate {
                dispatch(new Message.SetSelectedNodesIsEnabled(false));
            }, nodeContext.Select((NodeContext c) => c.CanDisableNodes)).AddSeparator()
            .AddCommandItem("Remove Invalid Arguments", delegate {
                dispatch(new Message.RemoveInvalidValueOverridesForSelectedNodes());
            }, nodeContext.Select((NodeContext c) => c.HasInvalidValueOverrides)).AddSeparator()
            .AddCommandItem(
                "Cut", "IconsVS/Cut.png", "Ctrl+X",
                ApplicationCommands.Cut
            ).AddCommandItem(
                "Copy", "IconsVS/Copy.png", "Ctrl+C",
                ApplicationCommands.Copy
            ).AddCommandItem(
                "Paste", "IconsVS/Paste.png", "Ctrl+V",
                ApplicationCommands.Paste
            )
                .AddSeparator().AddCommandItem(
                    "Delete", "IconsVS/Delete.png", "Del", delegate {
                        dispatch(new Message.DeleteSelectedGraphElements());
                    }, nodeContext.Select((NodeContext c) => c.CanDelete)
                ).Items;
        }

        /// <summary>
        /// Holds the finished item list from the builder, which is built once in the constructor.
        /// </summary>
        public IEnumerable<MenuItemViewModelBase> ContextMenuItems { get; }

        public NodeId Id { get; }

        public Point Position {
            get {
                return position.Value;
            }
        }

        public bool IsEnabled {
            get {
                return isEnabled.Value;
            }
        }

        public string UserName {
            get {
                return userName.Value;
            }
        }

        public string DisplayName {
            get {
                return displayName.Value;
            }
        }

        public NodeNotification? Notification {
            get {
                return notification.Value;
            }
        }

        public bool IsSelected {
            get {
                return isSelected.Value;
            }
        }

        /// <summary>
        /// Each subclass returns the connector view models it owns in its own order, and a node
        /// with no connectors yields nothing.
        /// </summary>
        public abstract IEnumerable<IConnectorViewModel> GetAllConnectors();
    }
}
