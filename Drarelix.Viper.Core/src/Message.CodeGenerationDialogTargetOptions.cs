/*
 * Message records that each carry one setting value for the code generation dialog, nested in the
 * abstract Message record. Each record takes its value as a positional property and passes its own
 * matching tag to the Message base constructor. As C# records, they compare by value and their
 * positional properties are init-only.
 */
using Drarelix.Viper.Model;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core {
    public abstract partial record Message {

        public sealed partial record SetCPrefixInCodeGenerationDialog {
        }

        /// <summary>
        /// The four Ethos-U records below share one shape: a single typed value, named after its
        /// type.
        /// </summary>
        public sealed record SetEthosUMemoryModeInCodeGenerationDialog(
            EthosUMemoryMode EthosUMemoryMode
        ) : Message(_SetEthosUMemoryModeInCodeGenerationDialogTag);

        public sealed record SetEthosUOptimizeInCodeGenerationDialog(
            EthosUOptimize EthosUOptimize
        ) : Message(_SetEthosUOptimizeInCodeGenerationDialogTag);

        public sealed record SetEthosUSystemConfigInCodeGenerationDialog(
            EthosUSystemConfig EthosUSystemConfig
        ) : Message(_SetEthosUSystemConfigInCodeGenerationDialogTag);

        public sealed record SetEthosUTensorAllocatorInCodeGenerationDialog(
            EthosUTensorAllocator EthosUTensorAllocator
        ) : Message(_SetEthosUTensorAllocatorInCodeGenerationDialogTag);

        /// <summary>
        /// NodeId is nullable here, so the message can also carry null rather than a node.
        /// </summary>
        public sealed record SetInputNodeIdInCodeGenerationDialog(
            NodeId? InputNodeId
        ) : Message(_SetInputNodeIdInCodeGenerationDialogTag);

        /// <summary>
        /// The record does no range check, so zero or negative values are carried unchanged.
        /// </summary>
        public sealed record SetMaxBlockDependencyInCodeGenerationDialog(
            int MaxBlockDependency
        ) : Message(_SetMaxBlockDependencyInCodeGenerationDialogTag);

        public sealed record SetMetaWareOptionsBatchSizeInCodeGenerationDialog(
            int BatchSize
        ) : Message(_SetMetaWareOptionsBatchSizeInCodeGenerationDialogTag);

        public sealed partial record SetMetaWareOptionsClustersInCodeGenerationDialog(
            int Clusters
        ) : Message(_SetMetaWareOptionsClustersInCodeGenerationDialogTag);
    }
}
