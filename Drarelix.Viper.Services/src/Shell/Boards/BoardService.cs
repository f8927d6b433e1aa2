/*
 * Lists boards by scanning the serial ports and the addresses and ports held in the static board
 * configuration, then turns each scan result into model boards and devices. Configuring a device
 * and connecting to it both open a link to the board on a worker thread and send the device's
 * options as strings. A connection keeps its link open and relays frames both ways as DataChunks.
 * Changes to the static configuration are passed on as OnBoardsChanged.
 */
using BoardLink;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Object;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using GalnoZo.Embryo.Entities;
using System.Collections.Immutable;

namespace Drarelix.Viper.Services.Shell.Boards;

/// <summary>
/// The boards found on the serial ports and at the configured Wi-Fi addresses, their devices,
/// and connections that stream the devices' frames as <see cref="DataChunk"/>s.
/// </summary>
public class BoardService : IBoardService
{
    private readonly StaticBoardConfigurationService _staticBoardConfiguration = new();

    /// <summary>
    /// Every add, update or removal of a configured board raises OnBoardsChanged with empty
    /// arguments.
    /// </summary>
    public BoardService()
    {
        _staticBoardConfiguration.BoardAdded += (_, _) => RaiseBoardsChanged();
        _staticBoardConfiguration.BoardUpdated += (_, _) => RaiseBoardsChanged();
        _staticBoardConfiguration.BoardRemoved += (_, _) => RaiseBoardsChanged();
    }

    public event EventHandler<BoardsConnectionsChangedEventArgs>? OnBoardsChanged;

    public bool LegacyDeviceNodeServiceEnabled => false;

    public IStaticBoardConfigurationService StaticBoardConfiguration => _staticBoardConfiguration;

    /// <summary>
    /// Each call runs a new scan; devices come back typed Unspecified and with no input parameters.
    /// </summary>
    public IEnumerable<Board> GetAvailableBoards() =>
        Scan().Select(b => new Board(new BoardId(b.Id), b.Name, b.ConnectionDescription, b.FirmwareVersion, b.ProtocolVersion, null,
            EntityCollection<DeviceId, Device>.Empty.AddRange(b.Devices.Select(d => (new DeviceId(d.Id),
                new Device(new DeviceId(d.Id), d.Name, d.Description, DeviceType.Unspecified, EntityCollection<ParameterId, InputParameter>.Empty))))))
        .ToList();

    /// <summary>Configures the device; null when the board is not found or does not answer in time.</summary>
    public async Task<DeviceState?> TryConfigureAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> options, TimeSpan timeout)
    {
        try
        {
            // The using closes the link once the device is configured; an IOException from opening
            // or configuring gives null.
            using var link = await OpenAsync(boardId, timeout);
            return ToDeviceState(link.Configure(deviceId.Id, ToOptions(options)));
        }
        catch (IOException)
        {
            return null;
        }
    }

    public Task<bool> ResetBoardAsync(BoardId boardId, TimeSpan timeout) =>
        Task.Run(() => BoardScanner.Reset(boardId.Id, timeout));

    public async Task<IDeviceConnection> ConnectDeviceAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> configurations, TimeSpan timeout)
    {
        // Unlike TryConfigureAsync, this keeps the link open: the returned connection owns it and
        // closes it on Dispose, and failures are not caught here.
        var link = await OpenAsync(boardId, timeout);
        return new DeviceConnection(link, ToDeviceState(link.Configure(deviceId.Id, ToOptions(configurations))));
    }

    public void Dispose()
    {
    }

    private IReadOnlyList<BoardInfo> Scan() =>
        BoardScanner.Scan(_staticBoardConfiguration.Boards.Select(b => (b.Address, b.Port)));

    private static Task<IBoardLink> OpenAsync(BoardId boardId, TimeSpan timeout) =>
        Task.Run(() => BoardScanner.Open(boardId.Id, timeout));

    private void RaiseBoardsChanged() => OnBoardsChanged?.Invoke(this, new BoardsConnectionsChangedEventArgs());

    /// <summary>
    /// Each option becomes a string keyed by its id. Floats use the invariant culture, so 0.5 is
    /// sent as "0.5" on any locale, and a one-of option sends its index. Two options with the same
    /// id make ToDictionary throw.
    /// </summary>
    private static IReadOnlyDictionary<string, string> ToOptions(IEnumerable<OptionValue> options) =>
        options.ToDictionary(o => o.OptionId.ToString(), o => o switch
        {
            OptionValueInt v => v.Value.ToString(),
            OptionValueFloat v => v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
            OptionValueBool v => v.Value.ToString(),
            OptionValueString v => v.Value,
            OptionValueOneOf v => v.Index.ToString(),
            _ => o.ToString()
        });

    /// <summary>
    /// A stream the board marks as output becomes a Source, because it feeds data into the graph;
    /// every stream is typed Float32.
    /// </summary>
    private static DeviceState ToDeviceState(DeviceInfo device) =>
        new(new DeviceId(device.Id), default, string.Empty, device.Streams
            .Select(s => new DeviceStream(s.Index, s.Name, s.IsOutput ? StreamDirection.Source : StreamDirection.Sink, new Brirotra.Shape(s.Shape),
                ImValueType.Float32, s.Frequency, 1, string.Empty, 0, 0, 1, 0, 0))
            .ToImmutableList());

    /// <summary>A configured device whose frames arrive as data chunks.</summary>
    private sealed class DeviceConnection : IDeviceConnection
    {
        private readonly IBoardLink _link;

        public DeviceConnection(IBoardLink link, DeviceState deviceState)
        {
            _link = link;
            DeviceState = deviceState;
            // Each frame from the link is raised as DataReceived, with its fields copied into a
            // DataChunk.
            _link.FrameReceived += frame => DataReceived?.Invoke(this, new DataStreamEventArgs(
                new DataChunk(frame.DeviceId, frame.StreamIndex, frame.FrameCount, frame.FrameNumber, frame.Payload, [])));
        }

        public DeviceState DeviceState { get; }

        public event EventHandler<DataStreamEventArgs>? DataReceived;
        public event EventHandler<DataInquireEventArgs>? DataInquire;

        /// <summary>
        /// Send does the reverse mapping, from a DataChunk to a Frame.
        /// </summary>
        public void Send(DataChunk data) =>
            _link.Send(new Frame(data.DeviceId, data.StreamIndex, data.FrameCount, data.FrameNumber, data.Payload));

        public void Start() => _link.Start();

        public void Stop() => _link.Stop();

        public void Dispose() => _link.Dispose();
    }
}
