/*
 * Links one graph node into the generated program, dispatching on the unit it refers to. Build
 * resolves the unit, may replace it with one produced by a reflection-invoked factory, and then
 * hands it to BuildFunction or BuildCompound. BuildFunction binds the node's inputs into an
 * expression parser and emits the unit's function calls into linker scopes. BuildCompound
 * recursively links a nested graph in a child LinkedUnit. Both require every incoming connection
 * to already have a value in context.Values, and both publish a value and scope for each outgoing
 * connection, so nodes must be built after their upstream nodes.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Model.Extensions;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;
using Drarelix.Viper.Utils;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Unit = Drarelix.Viper.Model.Unit;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildUnitNode
{
	public static bool Build(LinkedUnit context, Model.Node.Unit node)
	{
		var unit = context.Linker.UnitResolver.TryGetUnit<Unit>(node.UnitId);
		if (unit is null)
		{
			context.Errors.Add(node, new DrarelixException($"Unable to find unit definition ({node.UnitId})"));
			return false;
		}

		// These linker flags are set before the connectivity check, so a node that cannot be built
		// yet still marks the linker.
		if (unit.Info.Tags.OfType<UnitTag.RecordingDevice>().Any())
			context.Linker.HasRecordingNodes = true;
		if (unit.Info.Tags.OfType<UnitTag.Track>().Any())
			context.Linker.HasConnectedTrackNodes = true;

		// Returns false without recording an error when upstream values are not available yet or a
		// required input is unconnected.
		if (!IsConnected(context, node, unit))
			return false;

		if (unit.Info.VirtualFactory is not null)
		{
			// BuildVirtualUnit throws rather than returning null, so when it returns, the
			// generated unit replaces the resolved one.
			if (BuildVirtualUnit(context, node, unit.Info.VirtualFactory) is Unit newUnit)
				unit = newUnit;
		}

		if (node.UnitId.Id == "Drarelix.Units.Io.BrirotraSerialCapture")
		{
			context.Linker.HasDeprecatedProtocolCaptureNode = true;
			// A null BoardService also fails this check, because only an explicit true passes.
			if (context.Linker.BoardService?.LegacyDeviceNodeServiceEnabled != true)
				throw new Exception("This node requires protocol version 1 to be enabled. You can enable this in Tools->Options->General.");
		}

		var builtUnit = false;

		// A unit that is neither a Function nor a Compound leaves builtUnit false, so Build
		// reports failure.
		if (unit is Unit.Function function)
			builtUnit = BuildFunction(context, node, function);
		if (unit is Unit.Compound compound)
			builtUnit = BuildCompound(context, node, compound);

		if (builtUnit)
		{
			// Both checks assign context.Errors[node], so a connection error replaces an override
			// error recorded just before it.
			CheckParameterValueOverrides(context, node, unit);
			CheckConnections(context, node, unit);
		}

		return builtUnit;
	}

	public static bool BuildFunction(LinkedUnit context, ParameterizedNode node, Unit.Function unit)
	{
		// Rechecked here because Build may have swapped in a virtual unit with different
		// parameters.
		if (!IsConnected(context, node, unit))
			return false;

		var parser = new ImunitExpressionParser();
		// The key is the node path plus node id, so building the same node twice replaces the
		// earlier parser.
		context.Linker.Parsers[$"{context.NodePath}/{node.Id}"] = parser;

		// Values are layered: overrides first, then the linker context and globals, then
		// connection values, so a connected input wins over an override or global of the same
		// name.
		parser.SetValues(node.ParameterValueOverrides.Entities.ToDictionary(x => x.Key.Name, x => x.Value));
		parser.SetValue("__linker_context", context);

		if (context.Linker.Options.Globals is { } globals)
			parser.SetValues(globals);

		var linkedScopes = context.GetLinkedScopes(node).ToList();
		if (linkedScopes.Count == 0)
		{
			// A node with no incoming scopes falls back to the linker's root scope.
			linkedScopes.Add(context.Linker.Scope);
		}
		var linkedScope = linkedScopes.First();

		// Inputs arrive from more than one scope, so the node gets a new synchronization scope and
		// each foreign tensor input is routed through injected queue code.
		if (linkedScopes.Count > 1)
		{
			const int FUNCTION_VARIABLE_OFFSET = 16;
			context.Notes.Add(node, """
				Mixing of time domains. The input data to this node originates from different sources, which may lead to out-of-sync data.
				To address this, a queue for each input connector has been injected. Note that this node may not be used in enqueue/dequeue API.

				""");
			context.NodesWithTimeDomainSynchronization.Add(node.Id);
			context.Linker.HasMixingOfTimeDomains = true;

			linkedScope = TimeDomainSynchronization.CreateScope(context.Linker, parser);
			var timeDomain = new HashSet<double>();
			var connections = context.GetConnectionsByTarget(node);
			foreach (var conn in connections)
			{
				// The indexer cannot miss here, because IsConnected required a value for every
				// incoming connection.
				var value = context.Values[conn];
				if (context.Scopes.TryGetValue(conn, out var scope) && scope != linkedScope && value is ITensor tensor)
				{
					// Frequencies are rounded to 5 decimals before comparison: 99.9999999 and
					// 100.0 both become 100 and count as one domain, while 100 and 250 give the
					// error text "100 != 250".
					if (tensor.Frequency > 0)
						timeDomain.Add(Math.Round(tensor.Frequency, 5));
					value = TimeDomainSynchronization.InjectCode(context.Linker, tensor, parser, scope, linkedScope, FUNCTION_VARIABLE_OFFSET);
				}
				parser.SetValue(conn.TargetConnectorId.ParameterId.Name, value);
			}
			if (timeDomain.Count > 1)
			{
				context.Errors.Add(node,
					new DrarelixException("Mixing of time domains. Inputs to this node comes from different time domains with different frequencies. " +
						string.Join(" != ", timeDomain.Select(x => x.ToString(CultureInfo.InvariantCulture)))));
			}
		}
		else
		{
			var connections = context.GetConnectionsByTarget(node);
			foreach (var conn in connections)
			{
				parser.SetValue(conn.TargetConnectorId.ParameterId.Name, context.Values[conn]);
			}
		}

		// Timestamps come from the chosen scope, which is the synchronization scope when time
		// domains were mixed.
		context.SetParserTimestamps(unit, parser, linkedScope.Timestamps);

		context.Linker.UnitResolver.TryGetUnitFilePath(node.Info.OwnerUnitId, out var nodeFilePath);
		// Relative references are resolved against the directory of the file that owns the node.
		parser.Resolve(unit.Parameters, Path.GetDirectoryName(nodeFilePath));

		// DynamicInclude directive
		foreach (var expr in unit.Info.DynamicIncludeExpressions)
		{
			// Include expressions are evaluated after Resolve, so they can use resolved parameter
			// values.
			if (parser.Evaluate(expr) is not string filePath)
				throw new AssertException("The value expression given to <DynamicInclude> must evaluate to a string value.");
			context.Linker.AdditionalIncludes.Add(new CIncludeFragment(filePath, false));
		}
		if (unit.Interop.HasValue)
		{
			var ipcConfig = context.Linker.Options.IpcConfig;
			if (ipcConfig is not null)
			{
				// Endpoint indices continue from the linker counter: with EndpointCount 3 and two
				// stream parameters, the endpoints get 3 and 4 and the counter becomes 5.
				var endpointCount = context.Linker.EndpointCount;
				var ipcEndpointConfigs = unit.Parameters.OfType<FunctionUnitParameter.Stream>()
					.Select((p, i) => new IpcEndpointConfig(ipcConfig, p.Info.Name, p.IsWritable, endpointCount + i, context.Linker.NewIpcGuid()))
					.ToList();
				context.Linker.EndpointCount += ipcEndpointConfigs.Count;

				foreach (var endpointConfig in ipcEndpointConfigs)
				{
					// The cast throws if a stream parameter's resolved value is not a Tensor.
					BuildIpcEndpoint.InjectCode(context.Linker, endpointConfig, (Tensor)parser.GetValue(endpointConfig.ParameterName));
				}

				var arguments = unit.Parameters.ToImmutableDictionary(p => p.Info.Name, p => parser.GetValue(p.Info.Name));
				context.Linker.Interops.Add(new UnitInterop(node, unit, arguments, ipcEndpointConfigs.ToImmutableArray()));
			}
		}

		if (unit.Init is not null)
		{
			// Every generated call is mapped back to this context and node, so later diagnostics
			// on a call can name its source node.
			context.Linker.Init.CallFunction(context.Linker.UnitResolver, unit.Init, parser, unit.Parameters, call =>
			{
				context.Linker.CallToNodeMap[call] = new(context, node);
			});
		}
		// Soft-reset code is emitted only when the linker has a soft-reset function.
		if (context.Linker.SoftReset is not null && unit.SoftReset is not null)
		{
			context.Linker.SoftReset.CallFunction(context.Linker.UnitResolver, unit.SoftReset, parser, unit.Parameters, call =>
			{
				context.Linker.CallToNodeMap[call] = new(context, node);
			});
		}
		if (unit.Body is not null)
		{
			// The body goes into the function of the scope the inputs belong to, not the linker's
			// init function.
			linkedScope.Function.CallFunction(context.Linker.UnitResolver, unit.Body, parser, unit.Parameters, call =>
			{
				context.Linker.CallToNodeMap[call] = new(context, node);
			});
		}
		if (unit.NewDomain is not null)
		{
			if (context.Linker.Options.EnableEnqueueDequeueApi)
			{
				linkedScope = linkedScope.ForkEnqueueDequeue();
			}
			else
			{
				// ContextPushData units use a featureless queue: their status call is inserted
				// into the current function instead of becoming a linker conditional.
				bool usesFeaturelessQueue = unit.Info.Tags.OfType<UnitTag.ContextPushData>().Any();
				FunctionCall? condition = null;
				if (unit.Status is not null)
				{
					if (!usesFeaturelessQueue)
					{
						condition = new FunctionCall(unit.Status, parser);
						condition.BindArguments(parser.Values);
						context.Linker.AddConditional(condition);
					}
					else
					{
						var subCall = new FunctionCall(unit.Status, parser);
						subCall.BindArguments(parser.Values);
						subCall.ReturnBehaviour = CallReturnBehaviour.BreakEmptyEnd;
						// Inserted at index 0 so the status check runs before any other statement
						// already in this scope's function.
						linkedScope.Function.Body.Insert(0, subCall);
						context.Linker.CallToNodeMap[subCall] = new(context, node);
					}
				}
				if (usesFeaturelessQueue)
				{
					// Destination has time domain synchronization.
					if (context.Linker.HasRecordingNodes)
					{
						// With recording nodes, the new loop is parented to the main consume loop
						// instead of the current scope's function.
						linkedScope = linkedScope.ForkLoop(-1, context.Linker.MainConsumeLoop);
					}
					else
					{
						linkedScope = linkedScope.ForkLoop(-1, linkedScope.Function);
					}
				}
				else
				{
					// Without a featureless queue the new domain runs in its own loop with no
					// parent function; the source's conditional is kept by that loop.
					linkedScope = linkedScope.ForkLoop(255, null);
					if (condition is not null)
						context.Linker.StepConditionals.TryAdd(linkedScope.Steps[0], condition);
				}
			}

			// The scope was forked above, so these calls land in the new domain rather than in the
			// input scope.
			linkedScope.Function.CallFunction(context.Linker.UnitResolver, unit.NewDomain, parser, unit.Parameters, call =>
			{
				context.Linker.CallToNodeMap[call] = new(context, node);
				// Without the enqueue/dequeue API the new domain runs in the loop forked above, which
				// it leaves when it has no more data, so the statements after the loop still run.
				if (!context.Linker.Options.EnableEnqueueDequeueApi)
					call.ReturnBehaviour = CallReturnBehaviour.BreakEmpty;
			});
		}
		if (unit.Destructor is not null)
		{
			context.Linker.Destructor.CallFunction(context.Linker.UnitResolver, unit.Destructor, parser, unit.Parameters, call =>
			{
				context.Linker.CallToNodeMap[call] = new(context, node);
			});
		}

		// Contracts are checked and frequency and QParam propagated only after all calls have been
		// generated from the resolved values.
		parser.CheckContracts(unit.Info.Contracts);
		parser.PropagateTensorFrequencyAndQParam(unit.Parameters);

		// Forward timestamps.	
		var timestampsOutput = unit.Parameters.OfType<FunctionUnitParameter.OutputSocket>().SingleOrDefault(x => x.IsTimestamps);
		if (timestampsOutput is not null)
		{
			if (parser.Values.TryGetValue(timestampsOutput.Info.Name, out var value))
			{
				if (value is ITensor tensor)
				{
					// Downstream nodes on this scope then read these timestamps through
					// SetParserTimestamps.
					linkedScope.Timestamps = tensor;
				}	
			}
		}

		foreach (var conn in context.GetConnectionsBySource(node))
		{
			// The cast throws for non-tensor outputs, and Add throws if this connection already
			// has a value.
			var value = (ITensor)parser.Values[conn.SourceConnectorId.ParameterId.Name];
			context.Values.Add(conn, value);
			// Outgoing connections carry the possibly forked scope, which places downstream nodes
			// in the new domain.
			context.Scopes.Add(conn, linkedScope);
		}
		return true;
	}

	public static bool BuildCompound(LinkedUnit context, ParameterizedNode node, Unit.Compound unit)
	{
		if (!IsConnected(context, node, unit))
			return false;

		// The set holds the compound nodes on the current path; adding one already present means
		// the unit contains itself.
		if (node is Model.Node.Unit && !context.EternalRecursionDetection.Add((Model.Node.Unit)node))
		{
			throw new DrarelixException("Unit recursion detected");
		}

		var ins = new Dictionary<string, object>();
		var inScopes = new Dictionary<string, LinkedScope>();
		foreach (var p in unit.Nodes.OfType<ParameterInput>())
		{
			// Values are layered: declared defaults, then the node's overrides, then connected
			// values, with later entries winning.
			ins.Add(p.ExternalInput.Id.Name, p.ExternalInput.ValueContract.GetDefaultValue());
		}
		foreach (var kvp in node.ParameterValueOverrides.Entities)
		{
			ins[kvp.Key.Name] = kvp.Value;
		}
		foreach (var conn in context.GetConnectionsByTarget(node))
		{
			if (context.Values.TryGetValue(conn, out var value))
				ins[conn.TargetConnectorId.ParameterId.Name] = value;
			if (context.Scopes.TryGetValue(conn, out var scope))
				inScopes[conn.TargetConnectorId.ParameterId.Name] = scope;
		}
		// The child gets a copy of the recursion set, so sibling compounds using the same unit are
		// not mistaken for recursion.
		var subContext = new LinkedUnit(context.Linker, unit, context, node, context.EternalRecursionDetection.ToHashSet(), context.Pruned.Fork(node.Id, unit));
		context.Linker.AddLinked(subContext);

		var nodeDirectory = (string)null;
		if (context.Linker.UnitResolver.TryGetUnitFilePath(node.Info.OwnerUnitId, out var nodeFilePath))
			nodeDirectory = Path.GetDirectoryName(nodeFilePath);

		foreach (var kvp in ins)
		{
			var value = kvp.Value;
			foreach (var internalNode in unit.Nodes.OfType<ParameterInput>().Where(x => x.ExternalInput.Id.Name == kvp.Key))
			{
				if (internalNode.ExternalInput.ValueType == ParameterValueType.FileReference)
				{
					// Convert to absolute path.
					if (value is string str && !string.IsNullOrWhiteSpace(str) && nodeDirectory is not null)
					{
						var isAbsolute = Path.IsPathRooted(str);
						if (!isAbsolute)
						{
							// For example, "data/a.csv" with node directory "/proj/units" becomes
							// "/proj/units/data/a.csv". Rooted, blank or whitespace strings, and
							// values with no known directory, are passed through unchanged.
							str = Path.GetFullPath(Path.Combine(nodeDirectory, str));
						}
						value = str;
					}
				}
				else if (internalNode.ExternalInput.ValueType == ParameterValueType.DirectoryReference)
				{
					if (value is string str && !string.IsNullOrWhiteSpace(str) && nodeDirectory is not null)
					{
						var isAbsolute = Path.IsPathRooted(str);
						if (!isAbsolute)
						{
							str = Path.GetFullPath(Path.Combine(nodeDirectory, str));
						}
						value = str;
					}
				}

				// Only connections accepted by the linker's node filter receive the input value,
				// and each one also inherits the outer scope when that input came from a
				// connection.
				foreach (var conn in unit.GetConnectionsBySource(internalNode, context.Linker.Options.NodeFilter))
				{
					subContext.Values.Add(conn, value);
					if (inScopes.TryGetValue(kvp.Key, out var scope))
					{
						subContext.Scopes.Add(conn, scope);
					}
				}
			}
		}

		// The count is sampled before the recursive build, so growth afterwards means a data
		// source node was enabled inside this compound.
		var enabledNodeCount = context.EnabledInputNodeCount;

		var hasBuilt = subContext.BuildRecursive();

		if (node is Model.Node.Unit thisNode && enabledNodeCount < context.EnabledInputNodeCount)
		{
			context.FirstFoundInputNode ??= thisNode;
			if (context.Parent is not null)
				context.Parent.EnabledInputNodeCount++;
			// TryAdd keeps any error already recorded for either node, and both nodes are flagged
			// when a second source is found.
			if (context.EnabledInputNodeCount > 1)
			{
				context.Errors.TryAdd(node, new AggregateException("Only one data source node can be enabled at a time."));
				context.Errors.TryAdd(context.FirstFoundInputNode, new DrarelixException("Only one data source node can be enabled at a time."));
			}
		}

		if (!hasBuilt)
		{
			if (subContext.Errors.Any())
			{
				// Only the first inner error is reported, prefixed by the failing node's user name
				// or this unit's display name.
				throw new AggregateException(subContext.Errors.Select(x => (x.Key.Info.UserName ?? unit.Info.DisplayName) + " " + x.Value.Message).First());
			}
			throw new AggregateException("Errors or warnings inside node.");
		}

		foreach (var conn in context.GetConnectionsBySource(node))
		{
			var paramName = conn.SourceConnectorId.ParameterId.Name;
			// Single throws if the compound has no output node with this name, or more than one.
			var pOut = unit.Nodes.OfType<ParameterOutput>().Single(x => x.ExternalOutput.Id.Name == paramName);
			// The output node's incoming connection on its "value" parameter supplies the
			// compound's result.
			var sourceConn = unit.GetConnectionsByTarget(pOut, context.Linker.Options.NodeFilter).Single(x => x.TargetConnectorId.ParameterId.Name == "value");
			// Value and scope are copied only if the inner build produced them.
			if (subContext.Values.TryGetValue(sourceConn, out var value))
			{
				context.Values.Add(conn, value);
			}
			if (subContext.Scopes.TryGetValue(sourceConn, out var scope))
			{
				context.Scopes.Add(conn, scope);
			}
		}
		return true;
	}

	private static void CheckParameterValueOverrides(LinkedUnit context, ParameterizedNode node, Unit unit)
	{
		HashSet<string> allUnitParameters = unit switch
		{
			Unit.Compound compound => compound.Nodes.OfType<ParameterInput>().Select(x => x.ExternalInput.Id.Name).ToHashSet(),
			Unit.Function function => function.Parameters.Select(x => x.Info.Name).ToHashSet(),
			_ => throw new ArgumentException("Unknown node type")
		};

		// An override is unknown when it matches no unit parameter, unless its name is an ignored
		// legacy argument whose value is a string. The same legacy name with a non-string value is
		// still reported.
		var unusedOverrides = node.ParameterValueOverrides.Entities.Where(x => !allUnitParameters.Contains(x.Key.Name)
			&& (!context.Linker.Options.IgnoreLegacyArguments.Contains(x.Key.Name)
				|| x.Value is not string)).ToDictionary(x => x.Key.Name, x => x.Value);
		if (unusedOverrides.Any())
		{
			// Only the first unknown override appears in the message.
			context.Errors[node] = new DrarelixException($"Unknown input argument {unusedOverrides.First().Key} = '{unusedOverrides.First().Value}'");
		}
	}

	private static void CheckConnections(LinkedUnit context, ParameterizedNode node, Unit unit)
	{
		IImmutableList<Model.ParameterId> expectedInputs = unit switch
		{
			Unit.Compound compound => compound.Nodes.InputParameters.Ids,
			Unit.Function function => function.InputParameters.Ids,
			_ => throw new ArgumentException("Unknown node type")
		};
		// Except also removes duplicates, and only the first unknown connector is reported.
		var foundInputs = context.Unit.Connections.GetConnectedParameterIdsByTarget(node.Id).Except(expectedInputs).ToList();
		if (foundInputs.Any())
		{
			context.Errors[node] = new DrarelixException("Unknown input connector " + foundInputs.First().Name);
			// Returning here skips the output check, so at most one connector error is recorded.
			return;
		}

		IImmutableList<Model.ParameterId> expectedOutputs = unit switch
		{
			Unit.Compound compound => compound.Nodes.OutputParameters.Ids,
			Unit.Function function => function.OutputParameters.Ids,
			_ => throw new ArgumentException("Unknown node type")
		};
		var foundOutputs = context.Unit.Connections.GetConnectedParameterIdsBySource(node.Id).Except(expectedOutputs).ToList();
		if (foundOutputs.Any())
		{
			context.Errors[node] = new DrarelixException("Unknown output connector " + foundOutputs.First().Name);
		}
	}

	private static bool IsConnected(LinkedUnit context, Model.Node node, Unit unit)
	{
		var connections = context.GetConnectionsByTarget(node).ToList();
		// Any incoming connection whose upstream value is missing means the node is not ready yet.
		if (!connections.All(context.Values.ContainsKey))
			return false;

		IEnumerable<string> requiredInputs = unit switch
		{
			Unit.Compound compound => compound.Nodes.OfType<ParameterInput>().Where(x => x.ExternalInput.ValueType == ParameterValueType.Tensor && context.Linker.Options.NodeFilter(x)).Select(x => x.ExternalInput.Id.Name),
			Unit.Function function => function.Parameters.Where(x =>
			{
				if (x is FunctionUnitParameter.InputSocket s)
				{
					return !s.IsTimestamps && !s.IsOptional;
				}
				return false;
			}).Select(x => x.Info.Name),
			_ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
		};

		var inputs = connections.Select(x => x.TargetConnectorId.ParameterId.Name).ToHashSet();
		// A node with no required inputs passes even with no connections.
		if (!inputs.IsSupersetOf(requiredInputs))
			return false;

		return true;
	}

	private static Unit? BuildVirtualUnit(LinkedUnit context, Model.Node.Unit node, WeakMethod virtualContentFactory)
	{
		// The factory must be a static method, since it is invoked with a null target.
		var callMethod = new MethodRef(virtualContentFactory.AssemblyName, virtualContentFactory.ClassName, virtualContentFactory.MethodName);
		var methodInfo = callMethod.GetMethod();
		if (methodInfo is null)
		{
			throw new FormatException($"Unable to resolve static method {virtualContentFactory.MethodName} in class {virtualContentFactory.ClassName}");
		}

		var nodeDirectory = (string)null;
		if (context.Linker.UnitResolver.TryGetUnitFilePath(node.Info.OwnerUnitId, out var nodeFilePath))
			nodeDirectory = Path.GetDirectoryName(nodeFilePath);

		var arguments = new List<object>();

		// Arguments are injected by parameter type in declaration order, and any type not handled
		// below throws.
		foreach (var p in methodInfo.GetParameters())
		{
			if (p.ParameterType == typeof(IUnitResolver))
				arguments.Add(context.Linker.UnitResolver);
			else if (p.ParameterType == typeof(MetaData))
				arguments.Add(context.Linker.Init.Meta);
			else if (p.ParameterType.IsAssignableFrom(typeof(Model.Node)) || p.ParameterType.IsAssignableFrom(typeof(Model.Node.DotNet)) || p.ParameterType.IsAssignableFrom(typeof(Model.Node.Unit)))
				arguments.Add(node);
			else if (p.ParameterType == typeof(IExpressionParser))
			{
				// A fresh parser gets the node's overrides and then its connected values, so
				// connected values win.
				var parser = new ImunitExpressionParser();
				foreach (var overrides in node.ParameterValueOverrides.Entities)
				{
					var value = QuickHack(overrides.Key, overrides.Value);
					parser.SetValue(overrides.Key.Name, value);
				}
				foreach (var conn in context.GetConnectionsByTarget(node))
				{
					var value = QuickHack(conn.TargetParameterId, context.Values[conn]);
					parser.SetValue(conn.TargetConnectorId.ParameterId.Name, value);
				}
				arguments.Add(parser);
			}
			else
			{
				throw new NotSupportedException($"No dependency injection for parameter {p.ParameterType} {p.Name}");
			}
		}

		try
		{
			var unit = methodInfo.Invoke(null, arguments.ToArray()) as Unit;
			if (unit is null)
			{
				throw new DrarelixException("DotNet node invoke returned null");
			}
			// The unit id is rewritten to the node path plus node id, so each node gets its own
			// generated unit, which is also recorded in GeneratedUnits.
			unit = unit with { Id = new Model.UnitId(context.NodePath + "/" + node.Id.Id) };
			context.GeneratedUnits[node] = unit;
			return unit;
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			// Unwraps the reflection wrapper so callers see the factory's own exception.
			if (e.InnerException is not null)
			{
				throw e.InnerException;
			}
			throw;
		}
	}

	internal static object QuickHack(Model.ParameterId key, object value)
	{
		return value;
	}
}
