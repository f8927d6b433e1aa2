namespace Drarelix.Viper.Model;

/// <summary>
/// An open tool window; the name of each nested type is the Type of its ToolId.
/// </summary>
public abstract record Tool(ToolId Id)
{
    public sealed record NodeExplorer(ToolId Id) : Tool(Id);
}
