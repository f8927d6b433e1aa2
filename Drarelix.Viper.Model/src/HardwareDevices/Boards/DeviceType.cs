namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// The kind of a device on a board; a data logger records what the graph sends it.
/// </summary>
public enum DeviceType
{
    Unspecified,
    DataLogger
}
