/*
 * Reports a parameter input node as built only when every wire leaving its "value" parameter
 * already has a value, and returns true when no such wire exists.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildParameterInputNode
{
  public static bool Build(LinkedUnit context, ParameterInput node)
  {
    return context.GetConnectionsBySource(node)
      .Where(x => x.SourceConnectorId.ParameterId.Name == "value").ToList()
      .All(x => context.Values.ContainsKey(x));
  }
}
