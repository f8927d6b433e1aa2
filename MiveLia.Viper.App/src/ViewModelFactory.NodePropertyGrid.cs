/*
 * Builds the property-grid view model for one node of a compound unit document, chosen by the
 * node's type. The shared _state observable is narrowed first to the document context for the
 * key's DocumentId, then to the node context for its NodeId. The Expression, Constant, Assert and
 * Kernel builders each cast that context's node to their concrete type and read its IsReadOnly
 * flag. They hand the grid factory delegates rather than finished editors, so connector, test and
 * expression editors are built from the same observables when needed. Each also passes _dispatch
 * along.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using MiveLia.Viper.ViewModels.PropertyGrid;
using Node = Drarelix.Viper.Model.Node;

namespace MiveLia.Viper.App;

public partial class ViewModelFactory
{
    private NodePropertyGridViewModel CreateNodePropertyGridViewModel(PropertyGridKey.Node nodeKey)
    {
        // Both observables derive from _state, so any state change is re-evaluated against the
        // same document and node ids the key fixed at creation time.
        var compoundUnitDocumentContext =
            _state.SelectNotNullDistinct(s => s.GetCompoundUnitDocumentContext(nodeKey.DocumentId));
        var nodeContext =
            compoundUnitDocumentContext.SelectNotNullDistinct(d => d.GetNodeContext(nodeKey.NodeId));

        // Deferred so the node view model is built only when the grid asks for it, and it reuses
        // the document-context observable instead of looking the document up again.
        Func<NodeViewModel> createNodeViewModel = () => CreateNodeViewModel(compoundUnitDocumentContext, nodeKey.NodeId, nodeKey.NodeType);

        // The key's NodeType picks the grid; an unknown value throws ArgumentException.
        return nodeKey.NodeType switch
        {
            NodeType.ApiInput => CreateApiInputNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.ApiOutput => CreateApiOutputNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Expression => CreateExpressionNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Assert => CreateAssertNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Kernel => CreateKernelNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Unit => CreateUnitNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.DotNet => CreateDotNetNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.ParameterInput => CreateParameterInputNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.ParameterOutput => CreateParameterOutputNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.LabelList => CreateLabelListNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.ImageCollection => CreateImageCollectionNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Constant => CreateConstantNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            NodeType.Device => CreateDeviceNodePropertyGridViewModel(nodeContext, createNodeViewModel, nodeKey),
            _ => throw new ArgumentException()
        };
    }

    private ExpressionNodePropertyGridViewModel CreateExpressionNodePropertyGridViewModel(
        IObservable<NodeContext> nodeContext,
        Func<NodeViewModel> createNodeViewModel,
        PropertyGridKey.Node nodeKey)
    {
        // The as-cast yields null when the context holds a node of a different type.
        var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Expression);
        // Plain Select, so every context emission passes the read-only flag through, including
        // repeats of the same value.
        var isReadOnly = nodeContext.Select(c => c.IsReadOnly);

        // Each call builds a fresh editor bound to the live ExpressionText of the node, so several
        // editors can share one node stream.
        Func<ExpressionPropertyEditorViewModel> createExpressionPropertyEditorViewModel = () =>
            new ExpressionPropertyEditorViewModel(
                nodeKey.NodeId,
                node.Select(n => n.ExpressionText),
                isReadOnly,
                _dispatch);

        // Input connector editors get the node's current input ids, which update whenever the
        // node's Inputs change.
        var inputParameterIds = node.Select(n => n.Inputs.Ids);
        // Output connector editors receive an observable that emits a single null list once,
        // instead of ids taken from the node.
        var outputParameterIds = Observable.Return((IImmutableList<ParameterId>?)null);

        return new ExpressionNodePropertyGridViewModel(
            nodeKey,
            node,
            isReadOnly,
            createExpressionPropertyEditorViewModel,
            parameterId => CreateEditableInputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId, inputParameterIds),
            parameterId => CreateEditableOutputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId, outputParameterIds),
            createNodeViewModel,
            _dispatch);
    }

    /// <summary>
    /// The constant's value is edited through its output connector; its type may change only
    /// while the node is editable and its output is not connected.
    /// </summary>
    private ConstantNodePropertyGridViewModel CreateConstantNodePropertyGridViewModel(
        IObservable<NodeContext> nodeContext,
        Func<NodeViewModel> createNodeViewModel,
        PropertyGridKey.Node nodeKey)
    {
        // Null for any node that is not a Constant, same pattern as the other builders.
        var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Constant);
        var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
        // For example, an editable node with no connected outputs gives true, while one connected
        // output or read-only mode gives false.
        var canChangeType = nodeContext.Select(c => !c.IsReadOnly && c.ConnectedOutputParameterIds.Count == 0);
        // Emits every ParameterValueType member once, so the list of choices does not depend on
        // the node.
        var validTypes = Observable.Return<IEnumerable<ParameterValueType>>(Enum.GetValues<ParameterValueType>());

        // Only output connectors get an editor factory here, and no input-id list is passed to it.
        return new ConstantNodePropertyGridViewModel(
            nodeKey,
            node,
            isReadOnly,
            canChangeType,
            validTypes,
            createNodeViewModel,
            parameterId => CreateEditableOutputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
            _dispatch);
    }

    private AssertNodePropertyGridViewModel CreateAssertNodePropertyGridViewModel(
        IObservable<NodeContext> nodeContext,
        Func<NodeViewModel> createNodeViewModel,
        PropertyGridKey.Node nodeKey)
    {
        var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Assert);
        var isReadOnly = nodeContext.Select(c => c.IsReadOnly);

        // Builds one editor per test id; TryGet yields null when that id is not among the node's
        // tests.
        Func<int, AssertTestPropertyEditorViewModel> createAssertTestPropertyEditorViewModel = testId =>
            new AssertTestPropertyEditorViewModel(
                testId,
                nodeKey.NodeId,
                node.SelectNotNullDistinct(n => n.Tests.TryGet(testId, out var t) ? t : null),
                isReadOnly,
                _dispatch);

        // Shared by every input connector editor the grid creates, so each sees the same live list
        // of input ids.
        var inputParameterIds = node.Select(n => n.Inputs.Ids);
        return new AssertNodePropertyGridViewModel(
            nodeKey,
            node,
            isReadOnly,
            parameterId => CreateEditableInputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId, inputParameterIds),
            createAssertTestPropertyEditorViewModel,
            createNodeViewModel,
            _dispatch);
    }

    private KernelNodePropertyGridViewModel CreateKernelNodePropertyGridViewModel(
        IObservable<NodeContext> nodeContext,
        Func<NodeViewModel> createNodeViewModel,
        PropertyGridKey.Node nodeKey)
    {
        // The kernel grid gets no editor factories, only the node, its read-only flag, the node
        // view model factory and _dispatch.
        var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Kernel);
        var isReadOnly = nodeContext.Select(c => c.IsReadOnly);

        return new KernelNodePropertyGridViewModel(
            nodeKey,
            node,
            isReadOnly,
            createNodeViewModel,
            _dispatch);
    }
}
