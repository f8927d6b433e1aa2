/*
 * Presents one connection of the graph to the graph view. The constructor turns the connection,
 * selection, visibility, value-type, text and delete-permission streams into bindings, and each
 * property reads the latest value. The context menu sends Cut, Copy and Paste through the standard
 * WPF ApplicationCommands, so whichever command bindings handle them decide the action. Delete
 * dispatches the same DeleteSelectedGraphElements message as the graph's delete command.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra.GraphView.Api;
using MiveLia.Viper.ViewModels.Menu;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Graph
{
    public class ConnectionViewModel : ReactiveViewModel, IConnectionViewModel
    {
        public ConnectionViewModel(
            ConnectionId id,
            IObservable<Connection> connection,
            IObservable<bool> isSelected,
            IObservable<bool> isVisible,
            IObservable<ParameterValueType> valueType,
            IObservable<string> text,
            IObservable<bool> canDelete,
            Action<Message> dispatch)
        {
            Id = id;
            // Connector ids are cast to object so the bindings match the object-typed key
            // properties the graph view uses to find the connector ends.
            this.sourceConnectorKey = CreateOneWayBinding(connection.Select(c => (object)c.SourceConnectorId), "SourceConnectorKey");
            this.targetConnectorKey = CreateOneWayBinding(connection.Select(c => (object)c.TargetConnectorId), "TargetConnectorKey");
            this.valueType = CreateOneWayBinding(valueType, nameof(ValueType));
            this.isSelected = CreateOneWayBinding(isSelected, nameof(IsSelected));
            this.text = CreateOneWayBinding(text, nameof(Text));
            this.isVisible = CreateOneWayBinding(isVisible, nameof(IsVisible));
            ContextMenuItems = new MenuBuilder(AddChildViewModel)
                .AddCommandItem("Cut", "IconsVS/Cut.png", "Ctrl+X", ApplicationCommands.Cut)
                .AddCommandItem("Copy", "IconsVS/Copy.png", "Ctrl+C", ApplicationCommands.Copy)
                .AddCommandItem("Paste", "IconsVS/Paste.png", "Ctrl+V", ApplicationCommands.Paste)
                .AddSeparator()
                .AddCommandItem("Delete", "IconsVS/Delete.png", "Del", () => dispatch(new Message.DeleteSelectedGraphElements()), canDelete)
                .Items;
        }

        public ConnectionId Id { get; }

        public ParameterValueType ValueType => valueType.Value;

        public string Text => text.Value;

        public bool IsVisible => isVisible.Value;

        public IEnumerable<MenuItemViewModelBase> ContextMenuItems { get; }

        public object SourceConnectorKey => sourceConnectorKey.Value;

        public object TargetConnectorKey => targetConnectorKey.Value;

        /// <summary>
        /// Fixed directions: a connection leaves its source pointing right (+x) and enters its
        /// target from the left (-x), whatever the connection's data.
        /// </summary>
        public Vector SourceDirection => new Vector(1, 0);

        public Vector TargetDirection => new Vector(-1, 0);

        public bool IsSelected => isSelected.Value;

        private readonly IReactiveOneWayBinding<object> sourceConnectorKey;

        private readonly IReactiveOneWayBinding<object> targetConnectorKey;

        private readonly IReactiveOneWayBinding<ParameterValueType> valueType;

        private readonly IReactiveOneWayBinding<bool> isSelected;

        private readonly IReactiveOneWayBinding<string> text;

        private readonly IReactiveOneWayBinding<bool> isVisible;
    }
}
