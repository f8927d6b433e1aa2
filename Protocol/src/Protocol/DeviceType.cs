namespace Protocol;

/// <summary>
///     DeviceType defines the category/type of a device.
/// </summary>
public enum DeviceType
{
    /// <summary>
    ///     Unspecified or unknown device type
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_UNSPECIFIED")]
    Unspecified = 0,

    /// <summary>
    ///     Physical or logical sensor (input device)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_SENSOR")]
    Sensor = 1,

    /// <summary>
    ///     Audio/data playback device (output device)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_PLAYBACK")]
    Playback = 2,

    /// <summary>
    ///     Machine learning model inference device
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_MODEL")]
    Model = 3,

    /// <summary>
    ///     General purpose processing device
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_OTHER")]
    Other = 4,

    /// <summary>
    ///     Loopback device
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_LOOPBACK")]
    Loopback = 5,

    /// <summary>
    ///     Board device
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_TYPE_BOARD")]
    Board = 6
}
