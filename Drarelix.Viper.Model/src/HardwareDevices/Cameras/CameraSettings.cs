namespace Drarelix.Viper.Model.HardwareDevices.Cameras;

/// <summary>
/// Specifies camera settings.
/// </summary>
public sealed record CameraSettings(int Width, int Height);
