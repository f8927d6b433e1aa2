/*
 * Hands out serial connections keyed by port name, creating either the text-protocol connection or
 * the protobuf connection according to the requested protocol type. Connections are kept in a
 * concurrent dictionary, so every caller asking for the same port is given the stored connection.
 * ReadConfigCached returns null and Connect throws unless the legacy device node preference is
 * enabled. GetPortNames lists serial ports through WMI and the registry, and caches the result for
 * two seconds.
 */
using System.Collections.Concurrent;
using System.Management;
using Microsoft.Win32;
using MiveLia.Shell.Api.Services;
namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public class SensorService : ISensorService
    {
        private readonly ConcurrentDictionary<string, IIspConnection> _connections = new();

        /// <summary>
        /// Static, so the port list cache is shared by all instances.
        /// </summary>
        private static DateTime? _portCacheTime;
        private static IReadOnlyDictionary<string, string>? _portCache;
        
        public static IReadOnlyDictionary<string, string> GetPortNames()
        {
            // The list is rebuilt when the cache was never filled or is older than two seconds;
            // otherwise the cached map is returned as is.
            if (_portCacheTime is null || DateTime.UtcNow - _portCacheTime > TimeSpan.FromSeconds(2))
            {
                using var searcher = new ManagementClass("Win32_PnPEntity");

                // Keeps the entities whose ClassGuid equals the constant and groups them by the
                // PortName registry value under each device's Enum key. The map goes from port
                // name to the first entity's Caption; devices without that value all fall under
                // the empty key.
                _portCache = searcher.GetInstances()
                    .Cast<ManagementObject>()
                    .Where(x => x.GetPropertyValue("ClassGuid")?.ToString()?.ToUpper() == "{4D36E978-E325-11CE-BFC1-08002BE10318}")
                    .GroupBy(x => Registry.GetValue($@"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\{x.GetPropertyValue("PNPDeviceID")}\Device Parameters", "PortName", "")?.ToString() ?? "")
                    .ToDictionary(
                        g => g.Key,
                        g => (g.First().GetPropertyValue("Caption") as string)!);

                _portCacheTime = DateTime.UtcNow;
            }

            return _portCache!;
        }
        
        public BoardConfig? ReadConfigCached(string port, PortConfig config, TimeSpan? maxAge, ProtocolType protocolType)
        {
            if (!Services.PreferencesService.LegacyDeviceNodeServiceEnabled)
            {
                return null;
            }
            // The default age limit is 30 seconds.
            maxAge ??= TimeSpan.FromSeconds(30);
            try
            {
                if (_connections.TryGetValue(port, out var connection))
                {
                    var age = DateTime.UtcNow - connection!.BoardConfig.Time;
                    // A stored config is reused when it is younger than maxAge and was read with
                    // the same port settings, or whenever its connection is Ready, whatever its
                    // age. A config read 40 seconds ago on a closed connection is read again.
                    if ((age < maxAge && connection.PortConfig == config) || connection.State == SerialConnectionState.Ready)
                    {
                        return connection.BoardConfig;
                    }
                }

                connection = ConnectInternal(port, config, protocolType);
                // The connection is closed right after its config is read but is kept in the map,
                // so a later call can reuse that config while it is young enough.
                connection.Close();
                _connections[port] = connection;
                return connection.BoardConfig;
            }
            catch (Exception)
            {
                // ignored
            }
            return null;
        }

        private IIspConnection ConnectInternal(string port, PortConfig config, ProtocolType protocolType)
        {
            switch (protocolType)
            {
                case ProtocolType.BrirotraStreamingProtocol:
                {
                    var c = new IspConnection(port, config);
                    c.Connect();
                    return c;
                }
                case ProtocolType.TensorStreamingProtocol:
                {
                    var c = new IspConnectionTspWrapper(port, config);
                    c.Connect();
                    return c;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(protocolType), protocolType, null);
            }
        }

        public IIspConnection Connect(string port, PortConfig config, ProtocolType protocolType)
        {
            if (!Services.PreferencesService.LegacyDeviceNodeServiceEnabled)
            {
                throw new Exception("This node requires protocol version 1 to be enabled. You can enable this in Tools->Options->General.");
            }
            // A Ready connection on this port is reused. Otherwise any stored connection that is
            // not Closed is disposed, and a new one is connected and stored.
            if (!_connections.TryGetValue(port, out var connection) || connection.State != SerialConnectionState.Ready)
            {
                if (connection is not null && connection.State != SerialConnectionState.Closed)
                {
                    connection?.Dispose();
                }
                connection = ConnectInternal(port, config, protocolType);
                connection.Connect();
                _connections[port] = connection;
            }
            // This check applies to reused connections too, so two callers opening one port with
            // different settings fail here.
            if (connection.PortConfig != config)
            {
                throw new Exception($"The port {connection.Port} is configured multiple times with different settings ({connection.PortConfig}) and ({config}).\n" +
                                    $"Check the COM port settings for all nodes that are using {connection.Port}.");
            }
            return connection;
        }
    }
}
