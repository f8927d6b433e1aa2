namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// A sink stream takes data from the graph; a source stream feeds data into it.
/// </summary>
public enum StreamDirection
{
    Sink,
    Source
}
