/*
 * Keeps the code generation dialog as an immutable value in State.CodeGenerationDialogState and
 * changes it only by replacing the whole record. Opening the dialog works out which nodes can be
 * chosen, a starting input and output node, and an architecture from the unit's link results and
 * any saved parameters. The setters each rewrite one field through
 * UpdateCodeGenerationDialogState, which does nothing while the dialog is closed. Generating
 * copies the nodes that lie between the inputs and outputs into a temporary compound unit and adds
 * API input and output nodes to it. It then starts a background code generation task, saves the
 * parameters and closes the dialog.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Core;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Core.Actions;

public static class CodeGenerationDialogStateActions
{
	/// <summary>
	/// Returns the context unchanged, leaving the dialog closed, when the project has no link
	/// results or none for the unit's path. That path is built from the unit id with a null second
	/// part. Otherwise it builds and stores a fresh dialog state.
	/// </summary>
	internal static ActionContext<State, Command> OpenCodeGenerationDialog(this ActionContext<State, Command> context, Project project, Unit.Compound unit)
	{
		if (project.LinkResults?.Contexts.GetValueOrDefault(new LinkedNodePath(unit.Id, null)) is not { } linkContext)
		{
			return context;
		}

		// Only enabled nodes with exactly one tensor output can be chosen, and nodes that are
		// skipped or time-domain synchronized are excluded. Sorting by user name, then by type,
		// keeps the list order stable.
		var nodes = unit.Nodes
			.Where(n => n.Info is
			{
				IsEnabled: true
			} && n.FindOutputs(project, linkContext.LinkedNodePath).Count(p => p.ValueType == ParameterValueType.Tensor) == 1 && !linkContext.IsNodeSkipped(n.Id) && !linkContext.NodesWithTimeDomainSynchronization.Contains(n.Id))
			.OrderBy(x => x.Info.UserName).ThenBy(x => x.Type).ToList();
		// Only the ids are kept: they check a saved input node and become the dialog's list of
		// nodes that can be chosen.
		var availableNodeIds = nodes.Select(n => n.Id).ToImmutableArray();

		// The default input is the first enabled ApiInput in the sorted list, or else the first
		// node in it. It is null when no node passes the filter.
		var isInputValid = nodes.OfType<Node.ApiInput>().FirstOrDefault() ??
											 nodes.FirstOrDefault();
		CodeGenerationParams dialogState;
		// Saved parameters for this unit are reused, but the saved input node survives only if it
		// is still in availableNodeIds. For example, if the saved input node was later disabled or
		// removed, the default from isInputValid takes its place.
		if (project.ProjectDefinition.CodeGenerationParams.TryGetValue(unit.Id, out dialogState))
		{
			dialogState = dialogState with
			{
				InputNodeId = dialogState.InputNodeId is { } inputNodeId && availableNodeIds.Contains(inputNodeId) ? inputNodeId : isInputValid?.Id
			};
		}
		else
		{
			// With nothing saved, the output file name comes from the unit's path without its
			// extension and with spaces removed, so "My Unit" becomes "MyUnit". It is an empty
			// string when the unit's path is not found.
			dialogState = CodeGenerationParams.Default with
			{
				InputNodeId = isInputValid?.Id,
				OutputFileName = project.FindUnitPath(unit.Id)?.NameWithoutExtension.Replace(" ", "") ?? string.Empty
			};
		}

		// The output candidates depend on the input node, so this must run after InputNodeId is
		// settled above.
		var outputCandidateNodes = unit.GetCodeGenOutputNodeCandidates(linkContext, project, dialogState.InputNodeId).ToImmutableArray();
		// A saved output node that is not among the candidates is replaced by the last candidate.
		// The output becomes null when there are no candidates.
		if (!outputCandidateNodes.Any(x => x.OutputNodeId == dialogState.OutputNodeId))
		{
			dialogState = dialogState with
			{
				OutputNodeId = outputCandidateNodes.LastOrDefault()?.OutputNodeId
			};
		}

		CodeGenerationArchitecture architecture;
		// Without experimental features the architecture and target platform are both forced to
		// GenericC99, even if saved parameters name another platform.
		if (context.State.ExperimentalFeaturesEnabled)
		{
			// Several target platforms share one architecture family, and any platform not listed
			// here maps to GenericC99.
			architecture = dialogState.TargetPlatform switch
			{
				CodeGenerationTargetPlatform.PelrebexPsocEdgeM55U55 => CodeGenerationArchitecture.PelrebexPsoc,
				CodeGenerationTargetPlatform.PelrebexPsocEdgeM33NNLite => CodeGenerationArchitecture.PelrebexPsoc,
				CodeGenerationTargetPlatform.PelrebexPsoc6 => CodeGenerationArchitecture.PelrebexPsoc,
				CodeGenerationTargetPlatform.PelrebexAurixTC4x => CodeGenerationArchitecture.PelrebexAurix,
				CodeGenerationTargetPlatform.AurixTC4x => CodeGenerationArchitecture.PelrebexAurix,
				CodeGenerationTargetPlatform.Syntiant => CodeGenerationArchitecture.Syntiant,
				_ => CodeGenerationArchitecture.GenericC99
			};
		}
		else
		{
			architecture = CodeGenerationArchitecture.GenericC99;
			dialogState = dialogState with
			{
				TargetPlatform = CodeGenerationTargetPlatform.GenericC99
			};
		}

		// The output directory is resolved against the folder that holds the project file, so this
		// assumes the project path has a parent. The time-domain synchronized node set is passed
		// along as well as the filtered node ids.
		var state = context.State with
		{
			CodeGenerationDialogState = new CodeGenerationDialogState(project, linkContext, unit, availableNodeIds, outputCandidateNodes, linkContext.NodesWithTimeDomainSynchronization, project.FilePath.ParentPath!.Value.CombineWith(dialogState.RelativeOutputDirectory), architecture, dialogState)
		};
		return context.WithState(state);
	}

	/// <summary>
	/// Clearing the state closes the dialog. Both Generate and Cancel end here.
	/// </summary>
	private static ActionContext<State, Command> CloseCodeGenerationDialog(this ActionContext<State, Command> context)
	{
		var state = context.State with { CodeGenerationDialogState = null };
		return context.WithState(state);
	}

	/// <summary>
	/// A null input clears InputNodeId and sets the candidates to a default ImmutableArray, which
	/// is not the same as an empty one. OutputNodeId is left as it was in both branches.
	/// </summary>
	public static ActionContext<State, Command> SetInputNodeIdInCodeGenerationDialog(this ActionContext<State, Command> context, NodeId? inputNodeId)
	{
		if (inputNodeId == null)
			return context.UpdateCodeGenerationDialogState(s => s with { State = s.State with { InputNodeId = null }, AvailableOutputCandidateNodes = default(ImmutableArray<CodeGenerationOutputCandidateNode>) });
		return context.UpdateCodeGenerationDialogState(state => SetInputNodeId(state, inputNodeId.Value));
	}

	/// <summary>
	/// Recomputes the output candidates for the new input but does not touch OutputNodeId. The
	/// chosen output may therefore no longer be among AvailableOutputCandidateNodes.
	/// </summary>
	internal static CodeGenerationDialogState SetInputNodeId(CodeGenerationDialogState dialogState, NodeId inputNodeId)
	{
		var unit = dialogState.Unit;
		var project = dialogState.Project;

		return dialogState with
		{
			State = dialogState.State with
			{
				InputNodeId = inputNodeId
			},
			AvailableOutputCandidateNodes = unit.GetCodeGenOutputNodeCandidates(dialogState.LinkContext, project, inputNodeId).ToImmutableArray()
		};
	}

	/// <summary>
	/// The id is stored as given and is not checked against AvailableOutputCandidateNodes.
	/// </summary>
	public static ActionContext<State, Command> SetOutputNodeIdInCodeGenerationDialog(this ActionContext<State, Command> context, NodeId? outputNodeId)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				OutputNodeId = outputNodeId
			}
		});
	}

	/// <summary>
	/// Passes the change to SetOutputArchitecture on the dialog state instead of setting a field
	/// directly.
	/// </summary>
	public static ActionContext<State, Command> SetArchitectureInCodeGenerationDialog(this ActionContext<State, Command> context, CodeGenerationArchitecture architecture)
	{
		return context.UpdateCodeGenerationDialogState(s => s.SetOutputArchitecture(architecture));
	}

	/// <summary>
	/// Only TargetPlatform changes here. The architecture is mapped from the platform only when the
	/// dialog opens.
	/// </summary>
	public static ActionContext<State, Command> SetTargetPlatformInCodeGenerationDialog(this ActionContext<State, Command> context, CodeGenerationTargetPlatform targetPlatform)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				TargetPlatform = targetPlatform
			}
		});
	}

	/// <summary>
	/// The nested with-expressions copy MlCoretoolsOptions, so only SkipCleanup changes and the
	/// other ML core tools options are kept. The setters below follow the same pattern.
	/// </summary>
	public static ActionContext<State, Command> SetSkipCleanupInCodeGenerationDialog(this ActionContext<State, Command> context, bool skipCleanup)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					SkipCleanup = skipCleanup
				}
			}
		});
	}

	public static ActionContext<State, Command> SetSparsityInCodeGenerationDialog(this ActionContext<State, Command> context, bool sparsity)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					Sparsity = sparsity
				}
			}
		});
	}


	/// <summary>
	/// No range check is made, so zero or negative limits are stored as given. The same holds for
	/// MaxBlockDependency below.
	/// </summary>
	public static ActionContext<State, Command> SetRecursionLimitInCodeGenerationDialog(this ActionContext<State, Command> context, int recursionLimit)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					RecursionLimit = recursionLimit
				}
			}
		});
	}

	public static ActionContext<State, Command> SetMaxBlockDependencyInCodeGenerationDialog(this ActionContext<State, Command> context, int maxBlockDependency)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					MaxBlockDependency = maxBlockDependency
				}
			}
		});
	}

	public static ActionContext<State, Command> SetEthosUMemoryModeInCodeGenerationDialog(this ActionContext<State, Command> context, EthosUMemoryMode ethosUMemoryMode)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					EthosUMemoryMode = ethosUMemoryMode
				}
			}
		});
	}

	public static ActionContext<State, Command> SetEthosUOptimizeInCodeGenerationDialog(this ActionContext<State, Command> context, EthosUOptimize ethosUOptimize)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					EthosUOptimize = ethosUOptimize
				}
			}
		});
	}

	public static ActionContext<State, Command> SetEthosUSystemConfigInCodeGenerationDialog(this ActionContext<State, Command> context, EthosUSystemConfig ethosUSystemConfig)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					EthosUSystemConfig = ethosUSystemConfig
				}
			}
		});
	}

	public static ActionContext<State, Command> SetEthosUTensorAllocatorInCodeGenerationDialog(this ActionContext<State, Command> context, EthosUTensorAllocator ethosUTensorAllocator)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MlCoretoolsOptions = s.State.MlCoretoolsOptions with
				{
					EthosUTensorAllocator = ethosUTensorAllocator
				}
			}
		});
	}

	public static ActionContext<State, Command> SetOutputFileNameInCodeGenerationDialog(this ActionContext<State, Command> context, string outputFileName)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				OutputFileName = outputFileName
			}
		});
	}

	/// <summary>
	/// A relative directory and an absolute directory each have their own setter. Both are passed
	/// to methods on the dialog state.
	/// </summary>
	public static ActionContext<State, Command> SetRelativeOutputDirectoryInCodeGenerationDialog(this ActionContext<State, Command> context, string relativeOutputDirectory)
	{
		return context.UpdateCodeGenerationDialogState(s => s.SetRelativeOutputDirectory(relativeOutputDirectory));
	}

	public static ActionContext<State, Command> SetOutputDirectoryInCodeGenerationDialog(this ActionContext<State, Command> context, FileSystemPath outputDirectory)
	{
		return context.UpdateCodeGenerationDialogState(s => s.SetOutputDirectory(outputDirectory));
	}

	public static ActionContext<State, Command> SetCPrefixInCodeGenerationDialog(this ActionContext<State, Command> context, string cPrefix)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				CPrefix = cPrefix
			}
		});
	}

	public static ActionContext<State, Command> SetTimestampTrackingInCodeGenerationDialog(this ActionContext<State, Command> context, bool enableTimestampTracking)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				EnableTimestampTracking = enableTimestampTracking
			}
		});
	}

	public static ActionContext<State, Command> SetUseCmsisInCodeGenerationDialog(this ActionContext<State, Command> context, bool useCmsis)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				UseCmsis = useCmsis
			}
		});
	}

	public static ActionContext<State, Command> SetTfLiteMicroApiInCodeGenerationDialog(this ActionContext<State, Command> context, TfLiteApi api)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				TfLiteApi = api
			}
		});
	}

	/// <summary>
	/// Each MetaWare option is copied into a new MetaWareOptions record with one member changed. No
	/// value is checked here.
	/// </summary>
	public static ActionContext<State, Command> SetMetaWareOptionsVBufSizeInCodeGenerationDialog(this ActionContext<State, Command> context, int vBufferSize)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MetaWareOptions = s.State.MetaWareOptions with
				{
					VBufferSize = vBufferSize
				}
			}
		});
	}

	public static ActionContext<State, Command> SetMetaWareOptionsClustersInCodeGenerationDialog(this ActionContext<State, Command> context, int clusters)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MetaWareOptions = s.State.MetaWareOptions with
				{
					Clusters = clusters
				}
			}
		});
	}

	public static ActionContext<State, Command> SetMetaWareOptionsBatchSizeInCodeGenerationDialog(this ActionContext<State, Command> context, int batchSize)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MetaWareOptions = s.State.MetaWareOptions with
				{
					BatchSize = batchSize
				}
			}
		});
	}

	public static ActionContext<State, Command> SetMetaWareOptionsSampleCountInCodeGenerationDialog(this ActionContext<State, Command> context, int sampleCount)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MetaWareOptions = s.State.MetaWareOptions with
				{
					SampleCount = sampleCount
				}
			}
		});
	}

	public static ActionContext<State, Command> SetMetaWareOptionsReGenerateDataInCodeGenerationDialog(this ActionContext<State, Command> context, bool reGenerateData)
	{
		return context.UpdateCodeGenerationDialogState(s => s with
		{
			State = s.State with
			{
				MetaWareOptions = s.State.MetaWareOptions with
				{
					ReGenerateData = reGenerateData
				}
			}
		});
	}

	/// <summary>
	/// Returns the context unchanged unless the dialog is open, CanGenerate is true and both an
	/// input and an output node are set. Closing the dialog at the end is what ends the generate
	/// flow.
	/// </summary>
	public static ActionContext<State, Command> GenerateInCodeGenerationDialog(this ActionContext<State, Command> context)
	{
		// 2023-11-09; New behaviour; Include all apiInputs, all apiOutputs and all nodes that are in between them, when doing code generation
		if (context.State.CodeGenerationDialogState is not { CanGenerate: true, Project: var project, Unit: var unit, LinkContext: var linkContext, OutputDirectory: var outputDirectory, State: { InputNodeId: { } inputNodeId, OutputNodeId: { } outputNodeId } state })
		{
			return context;
		}

		// Add all API nodes
		var apiInputs = unit.Nodes.OfType<Node.ApiInput>().Where(x => x.Info.IsEnabled).ToList<Node>();
		var apiOutputs = unit.Nodes.OfType<Node.ApiOutput>().Where(x => x.Info.IsEnabled).ToList<Node>();

		// Despite its name, this map only ever records the fallback input node. Its id is then
		// skipped when nodes and connections are copied, because generated API input nodes take
		// its place. The fallback output node is not recorded, so it is copied like any other
		// node.
		var originalNodeIdToApiNodeId = new Dictionary<NodeId, Node>();

		if (apiInputs.Count == 0)
		{
			// Add the node specified in DialogState instead
			var node = unit.Nodes.FindNode<Node>(inputNodeId);
			if (node is not null)
			{
				apiInputs.Add(node);
				originalNodeIdToApiNodeId.Add(node.Id, node);
			}
		}

		if (apiOutputs.Count == 0)
		{
			// Add the node specified in DialogState instead
			var node = unit.Nodes.FindNode<Node>(outputNodeId);
			if (node is not null)
			{
				apiOutputs.Add(node);
			}
		}

		// The node ids found by searching between the inputs and outputs decide which nodes and
		// connections end up in the generated unit.
		var reachableNodeIds = unit.GetReachableNodeIds(
			apiInputs.Select(x => x.Id),
			apiOutputs.Select(x => x.Id)).ToList();

		// AddNode gives every copied node a new id, so nodeIdLookup maps each original id to its
		// id in this temporary unit. Every connection later goes through that map.
		var compound = new Unit.Compound(new UnitId("TEMP_API_UNIT"), UnitInfo.Empty, NodeCollection.Empty, ConnectionCollection.Empty);
		var nodeIdLookup = new Dictionary<NodeId, NodeId>();

		// Add all reachable nodes
		foreach (var nodeId in reachableNodeIds)
		{
			if (!originalNodeIdToApiNodeId.ContainsKey(nodeId))
			{
				if (unit.Nodes.TryGetNode(nodeId, out var node))
				{
					// The copy keeps all settings of the original node and takes only the id
					// handed out by the compound.
					compound = compound.AddNode((id, _) => node with { Id = id }, out var newNodeId);
					nodeIdLookup.Add(nodeId, newNodeId);
				}
			}
		}

		// Add API Input nodes (if needed)
		if (!compound.Nodes.OfType<Node.ApiInput>().Any())
		{
			// This runs only when no ApiInput was copied, which means the fallback input node is
			// in use. Its connections to reachable nodes are grouped by output parameter. Each
			// group that carries a tensor becomes one API input. For example, two tensor outputs
			// give "datain" and "datain1"; a group without a tensor is skipped and does not
			// advance i.
			var reachableConnections = unit.Connections.GetConnectionsBySource(inputNodeId).Where(c => reachableNodeIds.Contains(c.TargetNodeId));
			IGrouping<ParameterId, Connection>[] groupedByOutput = [.. reachableConnections.GroupBy(c => c.SourceParameterId)];
			int i = 0;
			foreach (var output in groupedByOutput)
			{
				if (linkContext.ConnectionValues.TryGetValue(output.First().Id, out var value) && value is ITensor tensor)
				{
					var apiParamName = i == 0 ? "datain" : $"datain{i}";
					i++;
					compound = compound.AddApiInputNode(
						apiParamName,
						"Input features",
						tensor.Shape,
						tensor.Type,
						tensor.Frequency, out var newNodeId,
						n => n.SetUserName(apiParamName)
					);
					// The entry is overwritten for each group, so after the loop it points at the
					// last API input that was created.
					nodeIdLookup[inputNodeId] = newNodeId;

					foreach (var connection in output)
					{
						if (nodeIdLookup.TryGetValue(connection.TargetNodeId, out var newId))
						{
							// Each API input feeds its "value" output to the copied targets.
							// Targets that were not copied are skipped.
							compound = compound.AddConnection(newNodeId, new ParameterId("value"), newId, connection.TargetParameterId);
						}
					}
				}
			}
		}

		if (!compound.Nodes.OfType<Node.ApiOutput>().Any())
		{
			// This happens when the chosen output node was not among the reachable nodes and so
			// was never copied. It only matters when the unit has no enabled ApiOutput of its own.
			if (!nodeIdLookup.TryGetValue(outputNodeId, out var nodeId) || !compound.Nodes.TryGetNode(nodeId, out var outputNode))
			{
				throw new DrarelixException("Internal Error - Output node not found");
			}

			// Every tensor output of the chosen output node becomes its own API output, named
			// "dataout", "dataout1" and so on in the order FindOutputs returns them.
			var outputs = outputNode.FindOutputs(project, linkContext.LinkedNodePath).Where(x => x.ValueType == ParameterValueType.Tensor);
			int outputIndex = 0;
			foreach (var output in outputs)
			{
				var apiParamName = outputIndex == 0 ? "dataout" : $"dataout{outputIndex}";
				outputIndex++;
				compound = compound.AddApiOutputNode(apiParamName, output.Description ?? "Output Features", out var apiOutputNodeId, n => n.SetUserName(apiParamName));

				compound = compound.AddConnection(nodeId, output.Id, apiOutputNodeId, new ParameterId("value"));
			}
		}

		// Add connections
		foreach (var connection in unit.Connections)
		{
			// Copies connections whose two ends are both reachable, except those leaving the
			// fallback input node. Those were already rewired from the API inputs above.
			if (reachableNodeIds.Contains(connection.TargetNodeId) && reachableNodeIds.Contains(connection.SourceNodeId) && !originalNodeIdToApiNodeId.ContainsKey(connection.SourceNodeId))
			{
				if (nodeIdLookup.TryGetValue(connection.SourceNodeId, out var sourceId) && nodeIdLookup.TryGetValue(connection.TargetNodeId, out var targetId))
				{
					compound = compound.AddConnection(sourceId, connection.SourceParameterId, targetId, connection.TargetParameterId);
				}
			}
		}

		// The background task starts first. The final dialog parameters are then saved for this
		// project and unit, and the dialog is closed last, with each step passing the updated
		// context on to the next.
		return ProjectActions.SaveCodeGenerationParams(
				BackgroundTaskActions.StartNewCodeGenerationTask(context, project, compound, state.OutputFileName, outputDirectory, state.TargetPlatform, state.CPrefix, state.EnableTimestampTracking, state.UseCmsis, state.TfLiteApi, state.MetaWareOptions, state.MlCoretoolsOptions), project.Id, unit.Id, state
			)
			.CloseCodeGenerationDialog();
	}

	/// <summary>
	/// Closes the dialog without saving any parameters or starting a task.
	/// </summary>
	public static ActionContext<State, Command> CancelInCodeGenerationDialog(this ActionContext<State, Command> context)
	{
		return context
			.CloseCodeGenerationDialog();
	}

	/// <summary>
	/// Does nothing while the dialog is closed. When the update gives back a record equal to the
	/// previous one, the same context is returned and no new State is made.
	/// </summary>
	private static ActionContext<State, Command> UpdateCodeGenerationDialogState(this ActionContext<State, Command> context, Func<CodeGenerationDialogState, CodeGenerationDialogState> update)
	{
		var previousState = context.State;
		CodeGenerationDialogState? previousDialogState = previousState.CodeGenerationDialogState;
		if (previousDialogState is null)
		{
			return context;
		}

		var updatedDialogState = update(previousDialogState);
		if (updatedDialogState != previousDialogState)
		{
			var state = previousState with { CodeGenerationDialogState = updatedDialogState };
			return context.WithState(state);
		}

		return context;
	}
}
