namespace Drarelix.Viper.Model;

/// <summary>
/// Type names the kind of tool, e.g. "NodeExplorer"; Id numbers tools across all kinds.
/// </summary>
public readonly record struct ToolId(string Type, int Id);
