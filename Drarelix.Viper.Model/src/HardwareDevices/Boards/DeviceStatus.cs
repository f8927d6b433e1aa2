namespace Drarelix.Viper.Model.HardwareDevices.Boards;

/// <summary>
/// The status a board reports for a configured device. The code names no status yet.
/// </summary>
public enum DeviceStatus
{
}
