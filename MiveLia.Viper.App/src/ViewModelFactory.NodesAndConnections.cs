/*
 * Builds reactive view models for graph nodes, their input and output connectors, and the
 * connections between them. CreateNodeViewModel narrows the document context to one node's
 * context, picks a view model class by node type, and passes it factory lambdas that build
 * connectors from that same node context when needed. Each connector or connection property is its
 * own observable projected from a context stream, so the UI follows state changes without the
 * factory holding any state. Messages from the view models go back through the dispatch delegate
 * given to the constructor.
 */
using MiveLia.Viper.ViewModels.Graph;
using MiveLia.Viper.ViewModels.Graph.Connectors;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Node;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using static GalnoZo.Embryo.Core.ObservableExtensions;

namespace MiveLia.Viper.App
{
	public partial class ViewModelFactory
	{
		/// <summary>
		/// Keeps the state stream, event stream and dispatch delegate; _dispatch is handed to every
		/// node and connection view model this factory builds.
		/// </summary>
		public ViewModelFactory(IObservable<State> state, IObservable<Event> events, Action<Message> dispatch)
		{
			_state = state;
			_events = events;
			_dispatch = dispatch;
		}

		/// <summary>
		/// The node context stream is derived once and shared by the node view model and all of its
		/// connectors, so they all read the same node. LabelList and ImageCollection nodes get no
		/// connector factories, and an unlisted NodeType throws ArgumentException.
		/// </summary>
		private NodeViewModel CreateNodeViewModel(IObservable<CompoundUnitDocumentContext> documentContext, NodeId nodeId, NodeType nodeType)
		{
			var nodeContext = documentContext.SelectNotNullDistinct(c => c.GetNodeContext(nodeId));
			// Unit nodes take their input and output ids from the referenced unit: the compound
			// unit's node parameters or the function's parameters. They get an empty array when
			// the unit is null and an ArgumentException for any other unit kind. Device nodes take
			// config inputs, stream inputs and the output ids found by FindOutputs for the project
			// and linked node path.
			return nodeType switch
			{
				NodeType.ApiInput => new ApiInputNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as ApiInput), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.ApiOutput => new ApiOutputNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as ApiOutput), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), _dispatch),
				NodeType.Expression => new ExpressionNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Expression), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.Assert => new AssertNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Assert), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), _dispatch),
				NodeType.Kernel => new KernelNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Kernel), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.Recurrent => new RecurrentNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Recurrent), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.Layer => new LayerNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Layer), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.Unit => new UnitNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Drarelix.Viper.Model.Node.Unit), nodeContext.SelectDistinct(c => c.Unit switch { Drarelix.Viper.Model.Unit.Compound cu => cu.Nodes.InputParameters.Ids, Drarelix.Viper.Model.Unit.Function f => f.InputParameters.Ids, null => ImmutableArray<ParameterId>.Empty, _ => throw new ArgumentException() }), nodeContext.SelectDistinct(c => c.Unit switch { Drarelix.Viper.Model.Unit.Compound cu => cu.Nodes.OutputParameters.Ids, Drarelix.Viper.Model.Unit.Function f => f.OutputParameters.Ids, null => ImmutableArray<ParameterId>.Empty, _ => throw new ArgumentException() }), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.DotNet => new DotNetNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as DotNet), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.ParameterInput => new ParameterInputNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as ParameterInput), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.ParameterOutput => new ParameterOutputNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as ParameterOutput), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), _dispatch),
				NodeType.LabelList => new LabelListNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as LabelList), _dispatch),
				NodeType.ImageCollection => new ImageCollectionNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as ImageCollection), _dispatch),
				NodeType.Constant => new ConstantNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Constant), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				NodeType.Device => new DeviceNodeViewModel(nodeId, nodeContext, nodeContext.SelectNotNullDistinct(c => c.Node as Device), ConfigInputParameterIds(nodeId, nodeContext), StreamInputParameterIds(nodeId, nodeContext), nodeContext.SelectNotNullDistinct(c => c.Node.FindOutputs(c.Project, c.LinkContext?.LinkedNodePath).Select(o => o.Id).ToImmutableList()), inputParameterId => CreateInputConnectorViewModel(nodeContext, nodeId, inputParameterId), outputParameterId => CreateOutputConnectorViewModel(nodeContext, nodeId, outputParameterId), _dispatch),
				_ => throw new ArgumentException()
			};
		}

		/// <summary>
		/// Yields an empty list for Device nodes and default (null) for any other node.
		/// </summary>
		private static IObservable<IImmutableList<ParameterId>> StreamInputParameterIds(NodeId nodeId, IObservable<NodeContext> nodeContext)
		{
			return nodeContext.SelectNotNullDistinct(c => c.Node switch
			{
				Device => ImmutableList<ParameterId>.Empty,
				_ => default
			});
		}

		/// <summary>
		/// For Device nodes, yields the input ids of c.Device, or null when the context has no
		/// device; for any other node, yields null.
		/// </summary>
		private static IObservable<IImmutableList<ParameterId>> ConfigInputParameterIds(NodeId nodeId, IObservable<NodeContext> nodeContext)
		{
			return nodeContext.SelectNotNullDistinct(c => c.Node switch
			{
				Device => c.Device?.Inputs.Ids.ToImmutableList(),
				_ => default
			});
		}

		/// <summary>
		/// Builds one input connector; every property below is a separate projection of the same
		/// node context.
		/// </summary>
		private InputConnectorViewModel CreateInputConnectorViewModel(IObservable<NodeContext> nodeContext, NodeId nodeId, ParameterId parameterId)
		{
			var id = new ConnectorId(nodeId, parameterId);
			// A missing input falls back to a placeholder of Unknown type named after the
			// parameter, so the connector still has a parameter to show; hasInput reports whether
			// the real one exists.
			var input = nodeContext.SelectDistinct(c => c.FindInput(parameterId) ?? InputParameter.Create(ParameterValueType.Unknown, parameterId.Name, parameterId.Name));
			var hasInput = nodeContext.Select(c => c.FindInput(parameterId) != null);
			var isConnected = nodeContext.Select(c => c.ConnectedInputParameterIds.Contains(parameterId));
			// True only when an override exists and differs from the default. A contract
			// override's default is used if present, else the input's own contract default.
			// Example: override 5 with default 5 gives false, and override 7 with default 5 gives
			// true.
			var hasValueOverride = nodeContext.Select(c => c.ParameterValueOverrides.TryGet(parameterId, out var v) && !Equals(v, c.ValueContractOverrides.TryGetValue(parameterId, out var vc) ? vc.GetDefaultValue() : c.FindInput(parameterId)?.ValueContract.GetDefaultValue()));
			var value = nodeContext.SelectDistinct(c =>
			{
				// A value contract override takes priority over the input's own contract.
				var vc = c.ValueContractOverrides.GetValueOrDefault(parameterId) ?? c.FindInput(parameterId)?.ValueContract;
				// The explicit override value wins, otherwise the contract default; both can be
				// null.
				object? v = c.ParameterValueOverrides.TryGet(parameterId, out var val) ? val : vc?.GetDefaultValue();
				// When the contract maps the value to an option display name, that name is shown
				// instead of the raw value.
				return vc?.TryGetOptionDisplayName(v, out var name) is true ? name : v;
			});
			// Visible if default connectors are shown, the input is connected, or an override
			// entry exists; this checks the key, so an override equal to the default still counts.
			var isVisible = nodeContext.Select(c => c.ShowDefaultConnectors || c.ConnectedInputParameterIds.Contains(parameterId) || c.ParameterValueOverrides.Entities.ContainsKey(parameterId));
			// Source connector of the first connection in the state's unit that targets this node
			// and parameter, or null when unconnected.
			var sourceConnectorId = nodeContext.Select(ct => ct.State.Unit.Connections.GetConnectionsByTarget(nodeId).FirstOrDefault(c => c.TargetParameterId == parameterId)?.SourceConnectorId);
			return new InputConnectorViewModel(id, input, isConnected, hasInput, sourceConnectorId, hasValueOverride, value, isVisible);
		}

		/// <summary>
		/// Same pattern as the input connector, without overrides, values or visibility.
		/// </summary>
		private OutputConnectorViewModel CreateOutputConnectorViewModel(IObservable<NodeContext> nodeContext, NodeId nodeId, ParameterId parameterId)
		{
			var id = new ConnectorId(nodeId, parameterId);
			// Missing outputs fall back to an Unknown-typed placeholder, with hasOutput giving the
			// real state.
			var output = nodeContext.SelectDistinct(c => c.FindOutput(parameterId) ?? OutputParameter.Create(ParameterValueType.Unknown, parameterId.Name, parameterId.Name));
			var isConnected = nodeContext.Select(c => c.ConnectedOutputParameterIds.Contains(parameterId));
			var hasOutput = nodeContext.Select(c => c.FindOutput(parameterId) is not null);
			return new OutputConnectorViewModel(id, output, isConnected, hasOutput);
		}

		/// <summary>
		/// Builds a connection view model; the connection itself comes from the given collection,
		/// while every other flag is read from the document context.
		/// </summary>
		private ConnectionViewModel CreateConnectionViewModel(IObservable<CompoundUnitDocumentContext> documentContext, IObservable<ConnectionCollection> connections, ConnectionId connectionId)
		{
			var connection = connections.SelectNotNullDistinct(c => c.FindConnection(connectionId));
			var isSelected = documentContext.Select(c => c.State.SelectedConnectionIds.Contains(connectionId));
			// The type comes from the source node's output. It is Unknown when the connection is
			// absent from the state's unit, the source node has no context, or the output is not
			// found.
			var valueType = documentContext.Select(c => c.State.Unit.Connections.FindConnection(connectionId) is { } k && c.GetNodeContext(k.SourceNodeId)?.FindOutput(k.SourceParameterId) is { } o ? o.ValueType : ParameterValueType.Unknown);
			// Style is the runtime type name of the linked value for this connection; it is null
			// without a link context or a value.
			var style = documentContext.SelectDistinct(c => c.LinkContext).Select(c => c?.ConnectionValues.GetValueOrDefault(connectionId)?.GetType().Name);
			// Selectable only while the connection still exists in the state's unit.
			var canSelect = documentContext.Select(c => c.State.Unit.Connections.FindConnection(connectionId) is not null);
			var canDeleteSelection = documentContext.Select(d => d.State.CanDeleteSelection);
			return new ConnectionViewModel(connectionId, connection, isSelected, canSelect, valueType, style, canDeleteSelection, _dispatch);
		}
	}
}
