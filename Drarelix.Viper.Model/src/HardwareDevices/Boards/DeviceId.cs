/*
 * Wraps an int so a device identifier can't be passed where another integer is expected.
 */
namespace Drarelix.Viper.Model.HardwareDevices.Boards;

public readonly record struct DeviceId( int Id );
