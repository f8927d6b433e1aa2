/*
 * Typed board identifier that wraps a Guid.
 */
namespace Drarelix.Viper.Model.HardwareDevices.Boards;

public readonly record struct BoardId( Guid Id )
{
    /// <summary>
    /// Guid.Parse throws on malformed text.
    /// </summary>
    public BoardId(string guid)
        : this( Guid.Parse( guid ) ) { }
}
