namespace Drarelix.Viper.Services.Build.Nodes;

/// <summary>
/// No build step is defined for layers.
/// </summary>
internal static class BuildLayerNode
{
}
