namespace Drarelix.Viper.Model;

/// <summary>
/// The ID of a node.
/// </summary>
public readonly record struct NodeId(string Id)
{
    /// <summary>
    /// Prints the bare ID so the node ID can be used directly as text.
    /// </summary>
    public override string ToString() => Id;
}
