/*
 * Shows an IGraphViewModel as an ItemsControl whose items are containers the control builds
 * itself: a NodeContainer per node and a ConnectionContainer per connection, all held in one
 * private ContainerCollection used as ItemsSource. Setting Graph subscribes to the graph's
 * PropertyChanged and, when they raise CollectionChanged, to its Nodes and Connections
 * collections. Each notification leads to a full diff or an incremental update that creates,
 * registers and drops containers. Two dictionaries map each view model to its container and must
 * stay in step with that collection. Templates, string formats and styles for containers come from
 * the control's own properties. Once the template is applied, the pan-and-zoom canvases are bound
 * to OffsetX, OffsetY and Scale.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Brirotra.GraphView.Api;
using Brirotra.GraphView.Wpf.Internal;
using Brirotra.GraphView.Wpf.Panels;
using Binding = System.Windows.Data.Binding;
using BindingOperations = System.Windows.Data.BindingOperations;
using BindingMode = System.Windows.Data.BindingMode;

namespace Brirotra.GraphView.Wpf.Controls;

/// <summary>
/// These parts are looked up in OnApplyTemplate. PART_CanvasLayer is searched for in ItemsPanel as
/// applied to the presenter, not in the control template. A part that is absent or of another type
/// only skips its bindings.
/// </summary>
[TemplatePart(Name = PART_CanvasLayer, Type = typeof(PanAndZoomCanvas))]
[TemplatePart(Name = PART_Presenter, Type = typeof(ItemsPresenter))]
[TemplatePart(Name = PART_OverlayCanvas, Type = typeof(PanAndZoomCanvas))]
public class GraphControl : ItemsControl
{
    /// <summary>
    /// Assigned once as ItemsSource and holding only UIElement containers, which ItemsControl
    /// treats as their own item containers.
    /// </summary>
    private readonly ContainerCollection _itemsSource = new();
    /// <summary>
    /// Keys are exactly the nodes that currently have a container, and the full resync diffs the
    /// graph's Nodes against them.
    /// </summary>
    private Dictionary<INodeViewModel, NodeContainer> _nodeContainers = new();
    /// <summary>
    /// Same role as the node map, for connections.
    /// </summary>
    private Dictionary<IConnectionViewModel, ConnectionContainer> _connectionContainers = new();

    /// <summary>
    /// Changing Graph unhooks the old graph, hooks the new one and resyncs both node and connection
    /// containers.
    /// </summary>
    public static readonly DependencyProperty GraphProperty =
        DependencyProperty.Register(nameof(Graph), typeof(IGraphViewModel), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(IGraphViewModel), OnGraphChanged));

    /// <summary>
    /// OffsetX, OffsetY and Scale are the view state shared by both canvases. They are bound
    /// two-way to the canvas layer, so values the canvas sets come back here.
    /// </summary>
    public static readonly DependencyProperty OffsetXProperty =
        DependencyProperty.Register(nameof(OffsetX), typeof(double), typeof(GraphControl),
            new FrameworkPropertyMetadata(defaultValue: 0d));

    public static readonly DependencyProperty OffsetYProperty =
        DependencyProperty.Register(nameof(OffsetY), typeof(double), typeof(GraphControl),
            new FrameworkPropertyMetadata(defaultValue: 0d));

    public static readonly DependencyProperty ScaleProperty =
        DependencyProperty.Register(nameof(Scale), typeof(double), typeof(GraphControl),
            new FrameworkPropertyMetadata(defaultValue: 1d));

    /// <summary>
    /// Node template, selector and string format are bound into each node container, so later
    /// changes reach existing containers without rebuilding them.
    /// </summary>
    public static readonly DependencyProperty NodeTemplateProperty =
        DependencyProperty.Register(nameof(NodeTemplate), typeof(DataTemplate), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(DataTemplate)));

    public static readonly DependencyProperty NodeTemplateSelectorProperty =
        DependencyProperty.Register(nameof(NodeTemplateSelector), typeof(DataTemplateSelector),
            typeof(GraphControl), new FrameworkPropertyMetadata(default(DataTemplateSelector)));

    public static readonly DependencyProperty NodeStringFormatProperty =
        DependencyProperty.Register(nameof(NodeStringFormat), typeof(string), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(string)));

    /// <summary>
    /// Container style is assigned as a plain value rather than bound, so this callback re-applies
    /// it to every existing node container. The selector property uses the same callback.
    /// </summary>
    public static readonly DependencyProperty NodeContainerStyleProperty =
        DependencyProperty.Register(nameof(NodeContainerStyle), typeof(Style), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(DataTemplate), OnNodeContainerStyleChanged));

    public static readonly DependencyProperty NodeContainerStyleSelectorProperty =
        DependencyProperty.Register(nameof(NodeContainerStyleSelector), typeof(StyleSelector), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(StyleSelector), OnNodeContainerStyleChanged));

    /// <summary>
    /// Bound into each connection container, like the node template.
    /// </summary>
    public static readonly DependencyProperty ConnectionTemplateProperty =
        DependencyProperty.Register(nameof(ConnectionTemplate), typeof(DataTemplate), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(DataTemplate)));

    public static readonly DependencyProperty ConnectionTemplateSelectorProperty =
        DependencyProperty.Register(nameof(ConnectionTemplateSelector), typeof(DataTemplateSelector),
            typeof(GraphControl), new FrameworkPropertyMetadata(default(DataTemplateSelector)));

    public static readonly DependencyProperty ConnectionStringFormatProperty =
        DependencyProperty.Register(nameof(ConnectionStringFormat), typeof(string), typeof(GraphControl),
            new FrameworkPropertyMetadata(default(string)));

    /// <summary>
    /// Re-applied to existing connection containers by its callback, like the node container style.
    /// </summary>
    public static readonly DependencyProperty ConnectionContainerStyleProperty =
        DependencyProperty.Register(nameof(ConnectionContainerStyle), typeof(Style),
            typeof(GraphControl),
            new FrameworkPropertyMetadata(default(DataTemplate), OnConnectionContainerStyleChanged));

    public static readonly DependencyProperty ConnectionContainerStyleSelectorProperty =
        DependencyProperty.Register(nameof(ConnectionContainerStyleSelector), typeof(StyleSelector),
            typeof(GraphControl),
            new FrameworkPropertyMetadata(default(StyleSelector), OnConnectionContainerStyleChanged));

    /// <summary>
    /// Feeds only the canvas layer's Background.
    /// </summary>
    public static readonly DependencyProperty CanvasBackgroundProperty =
        DependencyProperty.Register(nameof(CanvasBackground), typeof(Brush), typeof(GraphControl),
            new FrameworkPropertyMetadata(Brushes.Transparent));

    public GraphControl()
    {
        // The items shown are only the containers this control builds from Graph, never the view
        // models themselves.
        ItemsSource = _itemsSource;
        // One instance per control, created here and never replaced.
        ConnectorManager = new ConnectorManager();
    }

    static GraphControl()
    {
        // Points the default style key at this type so WPF looks up the theme style for
        // GraphControl, which supplies the template with the named parts.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphControl),
            new FrameworkPropertyMetadata(typeof(GraphControl)));
    }

    public IGraphViewModel Graph
    {
        get => (IGraphViewModel)GetValue(GraphProperty);
        set => SetValue(GraphProperty, value);
    }

    public double OffsetX
    {
        get => (double)GetValue(OffsetXProperty);
        set => SetValue(OffsetXProperty, value);
    }

    public double OffsetY
    {
        get => (double)GetValue(OffsetYProperty);
        set => SetValue(OffsetYProperty, value);
    }

    public double Scale
    {
        get => (double)GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    public DataTemplate NodeTemplate
    {
        get => (DataTemplate)GetValue(NodeTemplateProperty);
        set => SetValue(NodeTemplateProperty, value);
    }

    public DataTemplateSelector NodeTemplateSelector
    {
        get => (DataTemplateSelector)GetValue(NodeTemplateSelectorProperty);
        set => SetValue(NodeTemplateSelectorProperty, value);
    }

    public string NodeStringFormat
    {
        get => (string)GetValue(NodeStringFormatProperty);
        set => SetValue(NodeStringFormatProperty, value);
    }

    public Style NodeContainerStyle
    {
        get => (Style)GetValue(NodeContainerStyleProperty);
        set => SetValue(NodeContainerStyleProperty, value);
    }

    public StyleSelector NodeContainerStyleSelector
    {
        get => (StyleSelector)GetValue(NodeContainerStyleSelectorProperty);
        set => SetValue(NodeContainerStyleSelectorProperty, value);
    }

    public DataTemplate ConnectionTemplate
    {
        get => (DataTemplate)GetValue(ConnectionTemplateProperty);
        set => SetValue(ConnectionTemplateProperty, value);
    }

    public DataTemplateSelector ConnectionTemplateSelector
    {
        get => (DataTemplateSelector)GetValue(ConnectionTemplateSelectorProperty);
        set => SetValue(ConnectionTemplateSelectorProperty, value);
    }

    public string ConnectionStringFormat
    {
        get => (string)GetValue(ConnectionStringFormatProperty);
        set => SetValue(ConnectionStringFormatProperty, value);
    }

    public Style ConnectionContainerStyle
    {
        get => (Style)GetValue(ConnectionContainerStyleProperty);
        set => SetValue(ConnectionContainerStyleProperty, value);
    }

    public StyleSelector ConnectionContainerStyleSelector
    {
        get => (StyleSelector)GetValue(ConnectionContainerStyleSelectorProperty);
        set => SetValue(ConnectionContainerStyleSelectorProperty, value);
    }

    public Brush CanvasBackground
    {
        get => (Brush)GetValue(CanvasBackgroundProperty);
        set => SetValue(CanvasBackgroundProperty, value);
    }

    /// <summary>
    /// Set only in OnApplyTemplate, so both stay null until a template containing the parts has
    /// been applied.
    /// </summary>
    public PanAndZoomCanvas? CanvasLayer { get; private set; }
    public PanAndZoomCanvas? OverlayCanvas { get; private set; }

    /// <summary>
    /// Each part name equals its constant's own name through nameof.
    /// </summary>
    private const string PART_CanvasLayer = nameof(PART_CanvasLayer);
    private const string PART_Presenter = nameof(PART_Presenter);
    private const string PART_OverlayCanvas = nameof(PART_OverlayCanvas);

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (Template.FindName(PART_Presenter, this) is ItemsPresenter presenter)
        {
            // Forces the presenter to build its items panel now. Without this the panel may not
            // exist yet, and the canvas lookup below would find nothing.
            presenter.ApplyTemplate();
            // FindName on the ItemsPanel template resolves the name inside the panel generated for
            // this presenter.
            CanvasLayer = ItemsPanel.FindName(PART_CanvasLayer, presenter) as PanAndZoomCanvas;
            if (CanvasLayer is { } canvasLayer)
            {
                // Two-way, so scale and offsets the canvas layer sets on itself are written back
                // to this control and reach the overlay through the bindings below.
                BindingOperations.SetBinding(canvasLayer, PanAndZoomCanvas.ScaleProperty,
                    new Binding(nameof(Scale)) { Source = this, Mode = BindingMode.TwoWay, });
                BindingOperations.SetBinding(canvasLayer, PanAndZoomCanvas.OffsetXProperty,
                    new Binding(nameof(OffsetX)) { Source = this, Mode = BindingMode.TwoWay, });
                BindingOperations.SetBinding(canvasLayer, PanAndZoomCanvas.OffsetYProperty,
                    new Binding(nameof(OffsetY)) { Source = this, Mode = BindingMode.TwoWay, });
                BindingOperations.SetBinding(canvasLayer, BackgroundProperty,
                    new Binding(nameof(CanvasBackground)) { Source = this });
            }
        }

        // The overlay is looked up directly in the control template. This assignment always runs,
        // so the property becomes null when the part is absent.
        OverlayCanvas = Template.FindName(PART_OverlayCanvas, this) as PanAndZoomCanvas;
        if (OverlayCanvas is { } overlayCanvas)
        {
            // No mode is given, so these bindings use the target properties' default mode.
            BindingOperations.SetBinding(overlayCanvas,
                PanAndZoomCanvas.ScaleProperty, new Binding(nameof(Scale)) { Source = this, });
            BindingOperations.SetBinding(overlayCanvas,
                PanAndZoomCanvas.OffsetXProperty, new Binding(nameof(OffsetX)) { Source = this, });
            BindingOperations.SetBinding(overlayCanvas,
                PanAndZoomCanvas.OffsetYProperty, new Binding(nameof(OffsetY)) { Source = this, });
        }
    }

    private static void OnGraphChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // Forwards the typed old and new values to the instance handler.
        if (d is GraphControl c)
            c.OnGraphChanged(e.OldValue as IGraphViewModel, e.NewValue as IGraphViewModel);
    }

    private void OnGraphChanged(IGraphViewModel? oldGraph, IGraphViewModel? newGraph)
    {
        // Detaching the old graph stops it from driving container updates after it is replaced.
        if (oldGraph is not null)
            oldGraph.PropertyChanged -= OnGraphPropertyChanged;
        if (newGraph is not null)
            newGraph.PropertyChanged += OnGraphPropertyChanged;
        // Runs even when newGraph is null. Both resyncs then diff against empty lists and remove
        // every container.
        OnNodesPropertyChanged();
        OnConnectionsPropertyChanged();
    }

    private void OnGraphPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the Nodes and Connections names react. Any other name, including null or empty,
        // triggers no resync.
        if (e.PropertyName == nameof(IGraphViewModel.Nodes))
        {
            OnNodesPropertyChanged();
            return;
        }

        if (e.PropertyName == nameof(IGraphViewModel.Connections))
            OnConnectionsPropertyChanged();
    }

    /// <summary>
    /// The Nodes collection currently subscribed to, kept so the handler is removed from that same
    /// instance when Graph or its Nodes change.
    /// </summary>
    private INotifyCollectionChanged? _observedNodesCollection;

    private void OnNodesPropertyChanged()
    {
        // Resubscribes only when the Nodes instance changed. If Nodes does not implement
        // INotifyCollectionChanged, the field becomes null and later changes arrive only through
        // PropertyChanged or a new Graph.
        if (!ReferenceEquals(_observedNodesCollection, Graph?.Nodes))
        {
            if (_observedNodesCollection is not null)
                _observedNodesCollection.CollectionChanged -= OnNodesCollectionCollectionChanged;
            _observedNodesCollection = Graph?.Nodes as INotifyCollectionChanged;
            if (_observedNodesCollection is not null)
                _observedNodesCollection.CollectionChanged += OnNodesCollectionCollectionChanged;
        }

        // Full diff: with containers for A and B and Nodes now holding B and C, C is added and A
        // removed, while B keeps its container. Except uses set semantics, so a node listed twice
        // is added once.
        var nodes = Graph?.Nodes.ToList() ?? new List<INodeViewModel>();
        var addedNodes = nodes.Except(_nodeContainers.Keys);
        var removedNodes = _nodeContainers.Keys.Except(nodes);
        UpdateNodeContainers(addedNodes, removedNodes);
    }

    /// <summary>
    /// Only NewItems and OldItems are used. A Reset event has neither, so it runs a full resync.
    /// A Move has the same item in both lists and changes no container, so it is ignored.
    /// </summary>
    private void OnNodesCollectionCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Move)
            return;
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            OnNodesPropertyChanged();
            return;
        }
        // Replace arrives with both lists filled and is handled as adding the new items and
        // removing the old ones. OfType drops entries that are not node view models.
        var addedNodes = e.NewItems?.OfType<INodeViewModel>() ?? Enumerable.Empty<INodeViewModel>();
        var removedNodes = e.OldItems?.OfType<INodeViewModel>() ?? Enumerable.Empty<INodeViewModel>();
        UpdateNodeContainers(addedNodes, removedNodes);
    }

    private void UpdateNodeContainers(IEnumerable<INodeViewModel> addedNodes,
        IEnumerable<INodeViewModel> removedNodes)
    {
        // Materialized so each container is created once and the lazy added sequence is drained
        // before the dictionary changes. An added node must not already have a container, because
        // Dictionary.Add throws on an existing key.
        var addedContainers = addedNodes.Select(CreateNodeContainer).OfType<UIElement>().ToList();
        foreach (var child in addedContainers)
            if (child is NodeContainer { Node: { } node } container)
            {
                // Hooked so any size change of this container raises NodeLayoutChanged. It is
                // unhooked again on removal.
                container.SizeChanged += OnNodeSizeChanged;
                _nodeContainers.Add(node, container);
            }

        // Removals run after the adds. They are materialized before the loop below, so the lazily
        // read dictionary Keys are fully enumerated before Remove changes it. A node with no
        // container yields null here, and OfType drops it.
        var removedContainers = removedNodes
            .Select(node => _nodeContainers.GetValueOrDefault(node))
            .OfType<NodeContainer>()
            .Cast<UIElement>()
            .ToList();
        foreach (var child in removedContainers)
            if (child is NodeContainer { Node: { } node } container)
            {
                _nodeContainers.Remove(node);
                container.SizeChanged -= OnNodeSizeChanged;
                // Clears the container's DataContext so bindings inside the detached container
                // that go through DataContext stop resolving against what it held.
                container.DataContext = null;
            }

        // Both lists go to the collection in one call, after the dictionary already reflects them.
        _itemsSource.Update(addedContainers, removedContainers);
        // Raised after every update, even when both lists are empty.
        NodeLayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnNodeSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Any size change of a node container, including its first layout pass, raises the same
        // event as adding or removing nodes.
        NodeLayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    private NodeContainer CreateNodeContainer(INodeViewModel node)
    {
        var container = new NodeContainer { Node = node };

        // Bound with this control as Source, so later changes to NodeTemplate,
        // NodeTemplateSelector or NodeStringFormat reach existing containers.
        BindingOperations.SetBinding(container, ContentControl.ContentTemplateProperty,
            new Binding(nameof(NodeTemplate)) { Source = this, });
        BindingOperations.SetBinding(container, ContentControl.ContentTemplateSelectorProperty,
            new Binding(nameof(NodeTemplateSelector)) { Source = this, });
        BindingOperations.SetBinding(container, ContentControl.ContentStringFormatProperty,
            new Binding(nameof(NodeStringFormat)) { Source = this, });
        // An explicit NodeContainerStyle wins. The selector is asked only when that style is null.
        container.Style = NodeContainerStyle ?? NodeContainerStyleSelector?.SelectStyle(node, container);

        return container;
    }

    private static void OnNodeContainerStyleChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // Uses the same precedence as at creation for every node that currently has a container.
        if (d is GraphControl c)
            foreach (var container in c._nodeContainers.Values)
                container.Style = c.NodeContainerStyle ??
                                  c.NodeContainerStyleSelector?.SelectStyle(container.Node, container);
    }

    /// <summary>
    /// The Connections collection currently subscribed to, kept for the same resubscription rule as
    /// the Nodes collection.
    /// </summary>
    private INotifyCollectionChanged? _observedConnectionsCollection;

    private void OnConnectionsPropertyChanged()
    {
        // Resubscribes only when the Connections instance changed, as for nodes.
        if (!ReferenceEquals(_observedConnectionsCollection, Graph?.Connections))
        {
            if (_observedConnectionsCollection is not null)
                _observedConnectionsCollection.CollectionChanged -=
                    OnConnectionsCollectionCollectionChanged;
            _observedConnectionsCollection = Graph?.Connections as INotifyCollectionChanged;
            if (_observedConnectionsCollection is not null)
                _observedConnectionsCollection.CollectionChanged +=
                    OnConnectionsCollectionCollectionChanged;
        }

        // Diffs the current Connections against the keys of the connection map. Connections that
        // stay keep their containers.
        var newConnections = Graph?.Connections.ToList() ?? new List<IConnectionViewModel>();
        var addedNodes = newConnections.Except(_connectionContainers.Keys);
        var removedNodes = _connectionContainers.Keys.Except(newConnections);
        UpdateConnectionContainers(addedNodes, removedNodes);
    }

    private void OnConnectionsCollectionCollectionChanged(object? sender,
        NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Move)
            return;
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            OnConnectionsPropertyChanged();
            return;
        }
        // Replace is handled as adding the new items and removing the old ones. Move and Reset
        // were dealt with above, as for nodes.
        var addedConnections = e.NewItems?.OfType<IConnectionViewModel>() ??
                               Enumerable.Empty<IConnectionViewModel>();
        var removedConnections = e.OldItems?.OfType<IConnectionViewModel>() ??
                                 Enumerable.Empty<IConnectionViewModel>();
        UpdateConnectionContainers(addedConnections, removedConnections);
    }

    private void UpdateConnectionContainers(IEnumerable<IConnectionViewModel> addedConnections,
        IEnumerable<IConnectionViewModel> removedConnections)
    {
        // Materialized before registration, as for nodes. Unlike nodes, connection containers get
        // no SizeChanged hook, and no NodeLayoutChanged is raised after the update.
        var addedContainers = addedConnections.Select(CreateConnectionContainer).OfType<UIElement>().ToList();
        foreach (var child in addedContainers)
            if (child is ConnectionContainer { Connection: { } connection } container) 
                _connectionContainers.Add(connection, container);

        // TryGetValue yields null for a connection without a container, and OfType drops it. The
        // list is materialized before the dictionary is changed below.
        var removedContainers = removedConnections
            .Select(connection =>
                _connectionContainers.TryGetValue(connection, out var container) ? container : null)
            .OfType<ConnectionContainer>()
            .Cast<UIElement>()
            .ToList();
        foreach (var child in removedContainers)
            if (child is ConnectionContainer { Connection: { } connection } container)
            {
                _connectionContainers.Remove(connection);
                // Clears the DataContext of the detached container, as for node containers.
                container.DataContext = null;
            }

        _itemsSource.Update(addedContainers, removedContainers);
    }

    private ConnectionContainer CreateConnectionContainer(IConnectionViewModel connection)
    {
        var container = new ConnectionContainer { Connection = connection };

        BindingOperations.SetBinding(container, ContentControl.ContentTemplateProperty,
            new Binding(nameof(ConnectionTemplate)) { Source = this, });
        BindingOperations.SetBinding(container, ContentControl.ContentTemplateSelectorProperty,
            new Binding(nameof(ConnectionTemplateSelector)) { Source = this, });
        BindingOperations.SetBinding(container, ContentControl.ContentStringFormatProperty,
            new Binding(nameof(ConnectionStringFormat)) { Source = this, });
        // Same precedence as for nodes: the explicit style first, then the selector.
        container.Style = ConnectionContainerStyle ??
                          ConnectionContainerStyleSelector?.SelectStyle(connection, container);

        return container;
    }

    private static void OnConnectionContainerStyleChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // Re-applies the style to every connection that currently has a container.
        if (d is GraphControl c)
            foreach (var container in c._connectionContainers.Values)
                container.Style = c.ConnectionContainerStyle ??
                                  c.ConnectionContainerStyleSelector?.SelectStyle(container.Connection, container);
    }

    internal ConnectorManager ConnectorManager { get; }

    /// <summary>
    /// Raised after each node update batch and on any node container size change. Connection
    /// changes do not raise it.
    /// </summary>
    internal event EventHandler? NodeLayoutChanged;

    internal NodeContainer? FindNodeContainer(INodeViewModel nodeViewModel)
    {
        // Returns null for a node that has no container, such as one not in the current graph or
        // already removed.
        return _nodeContainers.GetValueOrDefault(nodeViewModel);
    }
}
