/*
 * Passes a constant node's value to each outgoing connection once every incoming connection has a
 * value.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal class BuildConstantNode
{
    public static bool Build(LinkedUnit context, Constant node)
    {
        if (!context.GetConnectionsByTarget(node).All(context.Values.ContainsKey))
        {
            return false;
        }

        foreach (var c in context.GetConnectionsBySource(node))
        {
            context.Values.Add(c, node.Value);
        }

        return true;
    }
}
