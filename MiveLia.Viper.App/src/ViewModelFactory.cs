/*
 * Builds view models for the code generation dialog and for compound-unit documents by projecting
 * the shared state stream into narrower per-dialog, per-document and per-node streams. Child view
 * models are not built up front: each parent receives factory lambdas that capture the same
 * projected stream, so a child is built only when the parent calls its lambda. Every view model
 * receives the dispatch callback to send messages back. The graph, unit usage tree and error menu
 * items of one document all derive from the single document context stream created in
 * CreateCompoundUnitDocumentViewModel.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using GalnoZo.Embryo.Core;
using MiveLia.Viper.ViewModels.Documents;
using MiveLia.Viper.ViewModels.Graph;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using MiveLia.Viper.ViewModels.Menu;
using MiveLia.Viper.ViewModels.UnitUsageTree;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using static Drarelix.Viper.Model.Unit;

namespace MiveLia.Viper.App;

public partial class ViewModelFactory
	// The state and event streams and the dispatch callback, set once by the constructor.
{
	private IObservable<State> _state;

	private IObservable<Event> _events;

	private Action<Message> _dispatch;

	public MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogViewModel CreateCodeGenerationDialogViewModel()
	{

		var dialogState = _state.SelectNotNullDistinct(s => s.CodeGenerationDialogState);
		// Each node item looks up its node by id in the current dialog state on every emission. A
		// missing node yields null for both the display name and the user name. These items are
		// always reported as available.
		Func<NodeId, MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogNodeItemViewModel> createNodeItem = delegate(NodeId nodeId)
		{
			var displayName = dialogState.SelectNotNull(delegate(Drarelix.Viper.Model.CodeGenerationDialogState s)
			{
				Node? node = s.Unit.Nodes.FindNode<Node>(nodeId);
				return (node == null) ? null : node.GetDisplayName(s.Project);
			});
			var nodeName = dialogState.Select(delegate(Drarelix.Viper.Model.CodeGenerationDialogState s)
			{
				Node? node = s.Unit.Nodes.FindNode<Node>(nodeId);
				return (node == null) ? null : node.Info.UserName;
			});
			var nodeAvailable = Observable.Return(value: true);
			return new MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogNodeItemViewModel(nodeId, displayName, nodeName, nodeAvailable);
		};
		// Differs from createNodeItem only in availability, which comes from the matching entry in
		// AvailableOutputCandidateNodes. Single throws if no entry, or more than one entry, has
		// this node id.
		Func<NodeId, MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogNodeItemViewModel> createOutputCandidateNodeItem = delegate(NodeId nodeId)
		{
			var displayName = dialogState.SelectNotNull(delegate(Drarelix.Viper.Model.CodeGenerationDialogState s)
			{
				Node? node = s.Unit.Nodes.FindNode<Node>(nodeId);
				return (node == null) ? null : node.GetDisplayName(s.Project);
			});
			var nodeName = dialogState.Select(delegate(Drarelix.Viper.Model.CodeGenerationDialogState s)
			{
				Node? node = s.Unit.Nodes.FindNode<Node>(nodeId);
				return (node == null) ? null : node.Info.UserName;
			});
			var nodeAvailable = dialogState.SelectDistinct((Drarelix.Viper.Model.CodeGenerationDialogState s) => s.AvailableOutputCandidateNodes.Single((CodeGenerationOutputCandidateNode x) => x.OutputNodeId == nodeId).Available);
			return new MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogNodeItemViewModel(nodeId, displayName, nodeName, nodeAvailable);
		};
		return new MiveLia.Viper.ViewModels.Dialogs.CodeGenerationDialogViewModel(dialogState, _state.Select((State s) => s.ExperimentalFeaturesEnabled), _dispatch, createNodeItem, createOutputCandidateNodeItem);
	}

	public CompoundUnitDocumentViewModel CreateCompoundUnitDocumentViewModel(DocumentId documentId)
	{

		// This one context stream is captured by the graph, usage tree and error menu factories
		// below, so all of them follow the same document.
		var documentContext = _state.SelectNotNullDistinct(s => s.GetCompoundUnitDocumentContext(documentId));
		// Yields null when the id does not map to a compound-unit document. The modified flag is
		// null when DeletedState is null.
		var hasUnsavedChanges = _state.SelectNotNullDistinct(delegate(State s)
		{
			if (s.Documents.Entities.GetValueOrDefault(documentId) is Document.CompoundUnit compoundUnit)
			{
				return compoundUnit;
			}
			return (Document.CompoundUnit?)null;
		}).Select((Document.CompoundUnit d) => d.DeletedState?.IsModified);

		return new CompoundUnitDocumentViewModel(documentId, documentContext, hasUnsavedChanges, () => CreateCompoundUnitGraphViewModel(documentId, documentContext), () => CreateUnitUsageTreeViewModel(documentContext), (NodeId nodeId) => CreateErrorNodeMenuItemViewModel(nodeId, documentContext), _dispatch);
	}

	private CompoundUnitGraphViewModel CreateCompoundUnitGraphViewModel(DocumentId documentId, IObservable<CompoundUnitDocumentContext> documentContext)
	{

		var compound = documentContext.SelectDistinct((CompoundUnitDocumentContext c) => c.State.Unit);
		var ctx = documentContext.SelectDistinct((CompoundUnitDocumentContext c) => c.State);
		// The folder is the parent of the project file's path, taken from the current project on
		// each emission.
		var projectFolder = documentContext.Select((CompoundUnitDocumentContext c) => c.Project.FilePath.ParentPath.Value);
		// Derived from the compound stream, so connection view models see the same unit snapshot
		// as the graph.
		var connections = compound.SelectDistinct((Compound u) => u.Connections);
		return new CompoundUnitGraphViewModel(documentId, compound, ctx, projectFolder, _events, (NodeId id, NodeType type) => CreateNodeViewModel(documentContext, id, type), (ConnectionId id) => CreateConnectionViewModel(documentContext, connections, id), _dispatch);
	}

	private UnitUsageTreeViewModel CreateUnitUsageTreeViewModel(IObservable<CompoundUnitDocumentContext> documentContext)
	{

		var contextTree = documentContext.SelectNotNullDistinct((CompoundUnitDocumentContext d) => d.UnitContextTree);
		// Only root paths are handed to the tree. Deeper items are reached through each item's own
		// child factory.
		var rootPaths = contextTree.Select((ContextTree t) => t.Items.Keys.Where((LinkedNodePath p) => p.IsRootPath).ToImmutableList());
		var selectedPath = documentContext.Select((CompoundUnitDocumentContext d) => d.State.LinkedNodePath);

		var pathDisplayName = documentContext.Select((CompoundUnitDocumentContext d) => GetPathDisplayName(d.State.LinkedNodePath, d.UnitContextTree));
		var unitName = documentContext.Select((CompoundUnitDocumentContext d) => d.Project.GetUnitDisplayName(d.State.Unit.Id));
		return new UnitUsageTreeViewModel(rootPaths, pathDisplayName, unitName, (LinkedNodePath p) => CreateUnitUsageTreeItemViewModel(p, contextTree, selectedPath));
	}

	/// <summary>
	/// Walks from the given path up through Parent and inserts each unit name at the front, so the
	/// result reads root first. For example, a path whose chain resolves to units Main, Filter and
	/// Gain from root to leaf gives "Main ➧ Filter ➧ Gain". If any step is missing from the tree,
	/// the whole result is the error text rather than a partial chain.
	/// </summary>
	private string GetPathDisplayName(LinkedNodePath? path, ContextTree? contextTree)
	{
		if (!path.HasValue || contextTree == null)
		{
			if (!path.HasValue)
			{
				return "No unit usage found";
			}
			return "Unable To resolve linked node path";
		}
		List<string> list = new List<string>();
		while (path.HasValue)
		{
			if (contextTree.Items.TryGetValue(path.Value, out var value))
			{
				list.Insert(0, value.UnitName);
			}
			else
			{
				return "Unable To resolve linked node path";
			}

			// The loop ends once a path has no Parent.
			path = path.GetValueOrDefault().Parent;
		}

		return string.Join(" ➧ ", list);
	}

	/// <summary>
	/// Each item passes its own factory down, so every level of the tree shares the same context
	/// and selection streams. An item is selected when its path equals the selected path.
	/// </summary>
	private UnitUsageTreeItemViewModel CreateUnitUsageTreeItemViewModel(LinkedNodePath path, IObservable<ContextTree?> contextTree, IObservable<LinkedNodePath?> selectedPath)
	{

		var item = contextTree.SelectNotNull((ContextTree t) => t.Items.GetValueOrDefault(path));
		var isSelected = selectedPath.Select((LinkedNodePath? p) => p == path);
		return new UnitUsageTreeItemViewModel(path, item, isSelected, (LinkedNodePath p) => CreateUnitUsageTreeItemViewModel(p, contextTree, selectedPath), _dispatch);
	}

	/// <summary>
	/// The label prefers the node's user name when it is not blank. Otherwise it falls back to the
	/// unit display name, then to the node's display name. It shows "Unknown" when the node cannot
	/// be found in the context.
	/// </summary>
	private MenuItemViewModelBase CreateErrorNodeMenuItemViewModel(NodeId nodeId, IObservable<CompoundUnitDocumentContext> context)
	{

		return new ReactiveCommandMenuItemViewModel(context.Select(delegate(CompoundUnitDocumentContext c)
		{
			NodeContext? nodeContext = c.GetNodeContext(nodeId);
			if (nodeContext == null)
			{
				return "Unknown";
			}
			string userName = nodeContext.Node.Info.UserName;
			return (userName == null || string.IsNullOrWhiteSpace(userName)) ? (nodeContext.UnitDisplayName ?? nodeContext.Node.GetDisplayName(c.Project)) : userName;
		}), "IconsExtra/LogError_Color_24x.png", null, delegate
		{
			// Clicking the item asks for the erroring node to be focused.
			_dispatch(new Message.FocusNode(nodeId));
		}, null);
	}
}
