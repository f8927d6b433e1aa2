namespace Drarelix.Viper.Model;

/// <summary>
/// The weight of a message shown on a node, from an error down to a plain instruction.
/// </summary>
public enum NotificationMessageType
{
    Error,
    Warning,
    Note,
    Instruction
}
