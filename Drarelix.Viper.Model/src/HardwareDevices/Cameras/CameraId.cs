/*
 * Wraps a camera's string identifier in its own value type, which is compared by value.
 */
namespace Drarelix.Viper.Model.HardwareDevices.Cameras;

public readonly record struct CameraId(string Id);
