namespace Protocol;

/// <summary>
///     StreamDirection defines the data flow direction of a stream.
/// </summary>
public enum StreamDirection
{
    /// <summary>
    ///     Unspecified direction
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("STREAM_DIRECTION_UNSPECIFIED")]
    Unspecified = 0,

    /// <summary>
    ///     Input stream - data flows into the device (e.g., APP to SENSOR)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("STREAM_DIRECTION_INPUT")]
    Input = 1,

    /// <summary>
    ///     Output stream - data flows out of the device (e.g., PLAYBACK to APP)
    /// </summary>
    [Google.Protobuf.Reflection.OriginalName("STREAM_DIRECTION_OUTPUT")]
    Output = 2
}
