namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    /// <summary>
    /// Hardware handshake of a serial port; units give it by name.
    /// </summary>
    public enum FlowControl
    {
        None,
        RtsCts,
        DtrDsr
    }

    public enum SerialConnectionState
    {
        Closed,
        Init,
        Ready,
        Error,
        Closing
    }

    /// <summary>
    /// The protocol a board speaks: the text/JSON protocol or length-delimited protobuf messages.
    /// </summary>
    public enum ProtocolType
    {
        BrirotraStreamingProtocol,
        TensorStreamingProtocol
    }

    public enum SensorOptionsValueType
    {
        Integer,
        Boolean,
        Float
    }
}
