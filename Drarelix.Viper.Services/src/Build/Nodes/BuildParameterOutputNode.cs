/*
 * Reports a parameter output node as built once every wire into its "value" parameter has a value.
 * If no wire targets that parameter, it throws instead of returning false.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildParameterOutputNode
{
  public static bool Build(LinkedUnit context, ParameterOutput node)
  {
    var connections = context.GetConnectionsByTarget(node).Where(x => x.TargetConnectorId.ParameterId.Name == "value").ToList();

    if (!connections.Any())
      throw new Exception("Parameter node not connected!");

    return connections.All(x => context.Values.ContainsKey(x));
  }
}
