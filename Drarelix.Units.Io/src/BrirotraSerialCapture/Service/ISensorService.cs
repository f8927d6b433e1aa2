namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    /// <summary>
    /// Shares serial connections to sensor boards by port name.
    /// </summary>
    public interface ISensorService
    {
        /// <summary>
        /// The board's configuration, read anew when the cached one is older than maxAge; null
        /// when it can't be read.
        /// </summary>
        BoardConfig? ReadConfigCached(string port, PortConfig config, TimeSpan? maxAge, ProtocolType protocolType);

        IIspConnection Connect(string port, PortConfig config, ProtocolType protocolType);
    }
}
