namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    /// <summary>
    /// A connection to a sensor board on a serial port: connects, reads the board's configuration
    /// and hands sensor data to one subscriber per sensor.
    /// </summary>
    public interface IIspConnection : IDisposable
    {
        SerialConnectionState State { get; }

        string Port { get; }

        PortConfig PortConfig { get; }

        BoardConfig? BoardConfig { get; }

        string? ErrorMessage { get; }

        void Connect();

        void Subscribe(string sensor, DeviceOptions options, Action<SensorDataMessage> callback);

        void Unsubscribe(string? sensor = null);

        void Close();
    }
}
