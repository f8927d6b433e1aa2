/*
 * Image collection nodes need no build work, so this always reports success.
 */
using static Drarelix.Viper.Model.Node;

namespace Drarelix.Viper.Services.Build.Nodes;

internal static class BuildImageCollectionNode
{
  public static bool Build(ImageCollection node)
  {
    return true;
  }
}
