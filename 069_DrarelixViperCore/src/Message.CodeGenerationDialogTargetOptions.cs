using Drarelix.Viper.Model;
using System.Collections.Immutable;

namespace Drarelix.Viper.Core {
    public abstract partial record Message {

        public sealed partial record SetCPrefixInCodeGenerationDialog {
        }

        /// <summary>
        /// Each record passes its own number to the Message base, here 29. The numbers run 29 to 36
        /// in declaration order with no repeats.
        /// </summary>
        public sealed record SetEthosUMemoryModeInCodeGenerationDialog(
            EthosUMemoryMode EthosUMemoryMode
        ) : Message(29);

        public sealed record SetEthosUOptimizeInCodeGenerationDialog(
            EthosUOptimize EthosUOptimize
        ) : Message(30);

        public sealed record SetEthosUSystemConfigInCodeGenerationDialog(
            EthosUSystemConfig EthosUSystemConfig
        ) : Message(31);

        public sealed record SetEthosUTensorAllocatorInCodeGenerationDialog(
            EthosUTensorAllocator EthosUTensorAllocator
        ) : Message(32);

        /// <summary>
        /// InputNodeId is nullable, so null is a valid payload.
        /// </summary>
        public sealed record SetInputNodeIdInCodeGenerationDialog(
            NodeId? InputNodeId
        ) : Message(33);

        /// <summary>
        /// No range check is made here. Zero or negative values are carried as given.
        /// </summary>
        public sealed record SetMaxBlockDependencyInCodeGenerationDialog(
            int MaxBlockDependency
        ) : Message(34);

        /// <summary>
        /// BatchSize is unchecked here too.
        /// </summary>
        public sealed record SetMetaWareOptionsBatchSizeInCodeGenerationDialog(
            int BatchSize
        ) : Message(35);

        public sealed partial record SetMetaWareOptionsClustersInCodeGenerationDialog(
            int Clusters
        ) : Message(36);
    }
}
