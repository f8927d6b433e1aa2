namespace Protocol;

/// <summary>
///     DeviceStatus defines the current status/state of a device.
/// </summary>
public enum DeviceStatus
{
    /// <summary>
    ///     Device is ready and idle
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_STATUS_READY")]
    Ready = 0,

    /// <summary>
    ///     Device is actively processing
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_STATUS_ACTIVE")]
    Active = 1,

    /// <summary>
    ///     Device is active but waiting
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_STATUS_ACTIVE_WAIT")]
    ActiveWait = 2,

    /// <summary>
    ///     Device is in an error state
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("DEVICE_STATUS_ERROR")]
    Error = 3
}
