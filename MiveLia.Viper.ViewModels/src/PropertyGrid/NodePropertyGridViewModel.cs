/*
 * Base view model for one node's property grid. It turns the observable node and read-only flag
 * into bindings that expose the node's enabled state and user name as grid properties. Edits to
 * those properties are passed to the dispatch callback as messages rather than written to the node
 * here. It also answers the grid's per-property callbacks: category and property sort order,
 * expansion, read-only overrides, and description and display-name overrides taken from the value
 * itself. Subclasses decide property order, and the grid header shows the child node view model.
 */
using System;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.Grids.PropertyData;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Modules.PropertiesTool.Api;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using GalnoZo.Embryo.ReactiveUI;
using static System.Reactive.Linq.Observable;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public abstract class NodePropertyGridViewModel : PropertyGridViewModel, IDynamicPropertyStateProvider, IHasPropertyGridHeader
{
    readonly IReactiveOneWayBinding<bool> isReadOnlyBinding;
    readonly IReactiveTwoWayBinding<bool> isNodeEnabledBinding;
    readonly IReactiveTwoWayBinding<string?> nodeUserNameBinding;

    protected NodePropertyGridViewModel(
        PropertyGridKey.Node key,
        IObservable<Node> node,
        IObservable<bool> isReadOnly,
        Func<NodeViewModel> createNodeViewModel,
        Action<Message> dispatch)
        : base(key)
    {
        Id = key.NodeId;
        Node = AddChildViewModel(createNodeViewModel);

        isReadOnlyBinding = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
        isNodeEnabledBinding = CreateTwoWayBinding(node.Select(n => n.Info.IsEnabled), v => dispatch(new Message.SetNodeIsEnabled(Id, v)), nameof(IsNodeEnabled));
        // A blank or whitespace-only name such as "  " is sent as null, so a cleared field never
        // stores spaces as the name.
        nodeUserNameBinding = CreateTwoWayBinding(node.Select(n => n.Info.UserName), v => dispatch(new Message.SetNodeUserName(Id, string.IsNullOrWhiteSpace(v) ? null : v)), nameof(NodeUserName));
    }

    [Browsable(false)]
    public NodeId Id { get; }

    [Browsable(false)]
    public NodeViewModel Node { get; }

    [Browsable(false)]
    public bool IsReadOnly => isReadOnlyBinding.Value;

    [Category("Node")]
    [DisplayName("Enabled")]
    [Description("Disabled nodes are ignored.")]
    public bool IsNodeEnabled
    {
        get => isNodeEnabledBinding.Value;
        set => isNodeEnabledBinding.Value = value;
    }

    [Category("Node")]
    [DisplayName("Node Name")]
    public string? NodeUserName
    {
        get => nodeUserNameBinding.Value;
        set => nodeUserNameBinding.Value = value;
    }
    
    void IDynamicPropertyStateProvider.OnCategoryModelCreated(CategoryModel model)
    {
        // Categories not listed get 80, which places them after Arguments (50) and before Advanced
        // (100).
        model.SortOrder = model.Name switch
        {
            "Unit" => 10,
            "Node" => 20,
            "Expression" => 30,
            "Output" => 40,
            "Arguments" => 50,
            "Advanced" => 100,
            _ => 80,
        };
    }
    
    void IDynamicPropertyStateProvider.OnDynamicPropertyCreated(IExtendedPropertyModel model)
    {
        // Property order comes from the subclass through GetSortOrder.
        model.SetSortOrder(GetSortOrder(model));

        // Collection and expandable-object values start expanded so their nested entries are
        // visible.
        if (model.PropertyDescriptor?.Converter is ICollectionTypeConverter)
            model.IsExpanded = true;
        if (model.PropertyDescriptor?.Converter is ExpandableObjectConverter)
            model.IsExpanded = true;
    }
    
    protected abstract int GetSortOrder(IExtendedPropertyModel model);
    
    /// <summary>
    /// True forces read-only and false forces editable; null gives no override. The grid-wide
    /// read-only flag is checked first, so it wins over every later rule.
    /// </summary>
    bool? IDynamicPropertyStateProvider.GetPropertyReadOnly(IExtendedPropertyModel model, string propertyName)
    {
        if (IsReadOnly)
            return true;
        
        // GetInterface matches by simple name, so any implemented interface named
        // IReactiveViewModel keeps the property editable.
        if (model.PropertyDescriptor?.PropertyType.GetInterface(nameof(IReactiveViewModel)) != null)
            return false;
        
        if (model.PropertyDescriptor?.Converter is ICollectionTypeConverter)
            return false;
        
        if (model.PropertyDescriptor?.Converter is ExpandableObjectConverter)
            return false;
        
        return null;
    }

    /// <summary>
    /// A value that carries its own description supplies the text; otherwise null gives no
    /// override.
    /// </summary>
    string? IDynamicPropertyStateProvider.GetPropertyDescription(IExtendedPropertyModel model, string propertyName)
    {
        if (model.Value is IHasDescription hasDescription)
            return hasDescription.Description;
        
        return null;
    }

    string? IDynamicPropertyStateProvider.GetPropertyDisplayName(IExtendedPropertyModel model, string propertyName)
    {
        if (model.Value is IHasDisplayName hasDisplayName)
            return hasDisplayName.DisplayName;
        
        return null;
    }

    /// <summary>
    /// The header shows the node view model through the view template named below.
    /// </summary>
    [Browsable(false)]
    public object PropertyToolHeader => Node;

    [Browsable(false)]
    public string PropertyToolHeaderTemplate => "NodePropertyGridHeaderView";

    [Browsable(false)]
    public bool ShowHeaderOnly => false;
}
