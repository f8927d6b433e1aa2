using Api = Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Parser;

namespace Drarelix.Units.TensorFlowLite.TfLiteModel
{
    /// <summary>
    /// Builds the chain init, then the set-input nodes in order, then invoke, then the get-output
    /// nodes. Every node receives the init node's handle. Each step reassigns compound, so the
    /// returned value is the only one that holds all the added nodes.
    /// </summary>
    public static class TfLiteMultiIoFactory
    {
        /// <summary>
        /// The content of the TfLiteModel unit: its input and output around the nodes that
        /// AddTfLiteNodes adds for the model at file_path (relative to the unit's file, as a
        /// dropped file is given).
        /// </summary>
        public static Unit Build(Api.IUnitResolver lib, Node.Unit node, IExpressionParser arguments)
        {
            if (!arguments.TryGetValue("file_path", out object file) || file is not string modelPath)
                throw new Exception("Expected parameter file_path");
            if (lib.TryGetUnitFilePath(node.Info.OwnerUnitId, out var unitPath))
                modelPath = Path.GetFullPath(modelPath, Path.GetDirectoryName(unitPath)!);
            int modelArenaSize = arguments.TryGetValue("model_arena_size", out object arena) && arena is int size ? size : 0;

            // The model unit's options are inputs of its content too, used above.
            var compound = Unit.Compound.CreateEmpty(new UnitId(Guid.NewGuid().ToString().ToLower()), UnitInfo.Empty)
                .AddParameterInputNode(new InputParameter(new ParameterId("input"), "Input", null, new ParameterValueContract.Tensor()), null, out NodeId inputNodeId)
                .AddParameterInputNode(new InputParameter(new ParameterId("file_path"), "File path", null, new ParameterValueContract.FileReference()), null, out _)
                .AddParameterInputNode(new InputParameter(new ParameterId("model_arena_size"), "Model arena size", null, new ParameterValueContract.Integer(0, 0, null, null)), null, out _)
                .AddParameterOutputNode(new OutputParameter(new ParameterId("output"), "Output", null, ParameterValueType.Tensor), out NodeId outputNodeId);
            compound = AddTfLiteNodes(compound, modelPath, modelArenaSize, "float32", "float32", Path.GetFileNameWithoutExtension(modelPath),
                out NodeId[] setInputNodeIds, out NodeId[] getOutputNodeIds);
            return compound
                .AddConnection(inputNodeId, new ParameterId("value"), setInputNodeIds[0], new ParameterId("input"))
                .AddConnection(getOutputNodeIds[0], new ParameterId("output"), outputNodeId, new ParameterId("value"));
        }

        /// <summary>
        /// Adds a TFLite model as a Compound node in the project. 
        /// It supports multiple inputs and outputs using dedicated nodes.
        /// </summary>
        /// <param name="compound">The compound to add the model to.</param>
        /// <param name="modelArenaSize">In bytes.</param>
        /// <param name="setInputNodeIds">nodes for input setting</param>
        /// <param name="getOutputNodeIds">nodes for output getting</param>
        /// <param name="arenaAllocation">
        /// "static" (default) | "static-private" | "heap" | "external"
        /// </param>
        /// <param name="weightsMode">
        /// "makefile-defined" (default) | "copy" | "xip"
        /// </param>
        /// <returns>The new compound.</returns>
        public static Unit.Compound AddTfLiteNodes(
        Unit.Compound compound, string modelPath, int modelArenaSize,
        string inputApiType, string outputApiType, string modelName,
        out NodeId[] setInputNodeIds, out NodeId[] getOutputNodeIds,
        string arenaAllocation = "static", string weightsMode = "makefile-defined")
        {
            // input_count and output_count must be present in the metadata and unbox to int, or
            // the casts below throw. A count of zero yields an empty id array and no nodes of that
            // kind.
            Api.ValueCollection metadata = TfLiteModelReader.LoadTfLiteModelCached(modelPath);
            int inputCount = (int)metadata["input_count"];
            int outputCount = (int)metadata["output_count"];

            // Add a single init node for the compound
            compound = compound.AddUnitNode(
                new UnitId("Drarelix.Units.TensorFlowLite.TfLiteInit"),
                out NodeId initNodeId,
                node => node with
                {
                    ParameterValueOverrides = node.ParameterValueOverrides.
                        // For the TfLiteInit node, set the model path
                        Add(new ParameterId("file_path"), modelPath).
                        // Set the estimated arena size.
                        Add(new ParameterId("model_arena_size"), modelArenaSize).
                        Add(new ParameterId("quant_helpers"), true).
                        // Configure the arena allocation strategy.
                        Add(new ParameterId("arena_allocation"), arenaAllocation).
                        // Configure the weights mode.
                        Add(new ParameterId("weights_mode"), weightsMode),

                    Info = node.Info with { UserName = modelName }
                });

            // Add set input nodes
            setInputNodeIds = new NodeId[inputCount];
            // Tracks the node whose sequence_out feeds the next node's sequence_in.
            NodeId? previousNode = null;
            for (int i = 0; i < inputCount; i++)
            {
                // The lambda captures the loop variable i; since AddUnitNode is called within the
                // same iteration, each node is given its own index.
                compound = compound.AddUnitNode(
                    new UnitId("Drarelix.Units.TensorFlowLite.TfLiteSetInput"),
                    out setInputNodeIds[i],
                    node => node with
                    {
                        ParameterValueOverrides = node.ParameterValueOverrides.
                            Add(new ParameterId("input_index"), i).
                            Add(new ParameterId("api_input_type"), inputApiType),

                        Info = node.Info with
                        {
                            UserName = $"Set Input {i}"
                        }
                    });

                // Connect the handle from the Init node
                compound = compound.AddConnection(
                    initNodeId, new ParameterId("handle"),
                    setInputNodeIds[i], new ParameterId("handle")
                );

                // Connect sequence input to sequence output
                if (previousNode.HasValue)
                {
                    // The first input has no predecessor, so it gets no sequence_in; each later
                    // input waits for the one before it, making the inputs run in index order 0,
                    // 1, 2 and so on.
                    compound = compound.AddConnection(
                        previousNode.Value, new ParameterId("sequence_out"),
                        setInputNodeIds[i], new ParameterId("sequence_in")
                    );
                }
                // After the loop this holds the last input node, which is what the invoke node
                // chains from below.
                previousNode = setInputNodeIds[i];
            }

            // Add a single invoke node
            compound = compound.AddUnitNode(
                new UnitId("Drarelix.Units.TensorFlowLite.TfLiteInvoke"),
                out NodeId invokeNodeId,
                node => node with
                {
                    Info = node.Info with
                    {
                        UserName = $"Invoke {modelName}"
                    }
                });

            // Connect the handle and the sequence from the last set input to invoke
            compound = compound.AddConnection(
                initNodeId, new ParameterId("handle"),
                invokeNodeId, new ParameterId("handle")
            );
            // With zero inputs previousNode stays null, so invoke gets no sequence_in and is
            // ordered only by its handle connection to init.
            if (previousNode.HasValue)
            {
                compound = compound.AddConnection(
                    previousNode.Value, new ParameterId("sequence_out"),
                    invokeNodeId, new ParameterId("sequence_in")
                );
            }

            // Add get output nodes
            getOutputNodeIds = new NodeId[outputCount];
            // Each output node is given the model path as well as the handle, and its output_index
            // matches its position in getOutputNodeIds.
            for (int i = 0; i < outputCount; i++)
            {
                // The out array elements are filled here, so callers can use getOutputNodeIds[i]
                // to reach output i.
                compound = compound.AddUnitNode(
                    new UnitId("Drarelix.Units.TensorFlowLite.TfLiteGetOutput"),
                    out getOutputNodeIds[i],
                    node => node with
                    {
                        ParameterValueOverrides = node.ParameterValueOverrides.
                            Add(new ParameterId("file_path"), modelPath).
                            Add(new ParameterId("output_index"), i).
                            Add(new ParameterId("api_output_type"), outputApiType),

                        Info = node.Info with
                        {
                            UserName = $"Get Output {i}"
                        }
                    });

                // Connect each get output to the init and invoke nodes
                compound = compound.AddConnection(
                    initNodeId, new ParameterId("handle"),
                    getOutputNodeIds[i], new ParameterId("handle"));

                // Every output hangs off the invoke node's sequence_out, not off the previous
                // output, so the outputs are ordered only after invoke and not among themselves.
                compound = compound.AddConnection(
                    invokeNodeId, new ParameterId("sequence_out"),
                    getOutputNodeIds[i], new ParameterId("sequence_in"));
            }

            // The caller's original compound does not contain these nodes; only this returned
            // value does.
            return compound;
        }
    }
}
