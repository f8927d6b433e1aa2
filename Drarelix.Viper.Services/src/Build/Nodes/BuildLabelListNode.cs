/*
 * Adds each label of a label-list node to the linker's shared label collection and always
 * succeeds.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildLabelListNode
{
  public static bool Build(LinkedUnit context, LabelList node)
  {
    foreach (var label in node.Labels)
      context.Linker.Labels.Add(label);

    return true;
  }
}
