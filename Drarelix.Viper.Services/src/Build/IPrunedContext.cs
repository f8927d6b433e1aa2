using NodeId = Drarelix.Viper.Model.NodeId;
using Compound = Drarelix.Viper.Model.Unit.Compound;

namespace Drarelix.Viper.Services.Build;

/// <summary>
/// Which nodes of one compound survive pruning, with a child context per nested compound node.
/// </summary>
public interface IPrunedContext
{
    bool IsNodePruned(NodeId node);

    IPrunedContext Fork(NodeId node, Compound compound);
}
