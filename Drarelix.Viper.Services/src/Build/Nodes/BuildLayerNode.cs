/*
 * Layer nodes cannot be built, and any attempt throws NotSupportedException naming the node's id.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildLayerNode
{
    public static bool Build(LinkedUnit context, Layer node) =>
        throw new NotSupportedException($"Layer node {node.Id.Id} has no build step.");
}
