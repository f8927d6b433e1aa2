/*
 * Declares the streaming contracts for boards and devices. A board service lists the available
 * boards, exposes an event for changes in board connections, configures or resets a board within a
 * timeout, and opens a device connection. The connection exposes its device state, sends data
 * chunks, has events for received data and data inquiries, and is started and stopped explicitly.
 * Both are disposable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace  Drarelix.Viper.Services.Api.StreamingProtocol;

public sealed record DataInquire( int DeviceId, int StreamIndex, int FrameCount );

public record BoardsConnectionsChangedEventArgs;

public interface IBoardService : IDisposable
{
    event EventHandler<BoardsConnectionsChangedEventArgs> OnBoardsChanged;
    bool LegacyDeviceNodeServiceEnabled { get; }
    IEnumerable<Board> GetAvailableBoards();

    /// <summary>
    /// The nullable result leaves room for a configuration attempt that yields no device state.
    /// </summary>
    Task<DeviceState?> TryConfigureAsync(
            BoardId boardId,
            string boardName,
            DeviceId deviceId,
            IEnumerable<OptionValue> options,
            TimeSpan timeout);
    Task<bool> ResetBoardAsync(BoardId boardId, TimeSpan timeout);
    Task<IDeviceConnection> ConnectDeviceAsync(
        BoardId boardId,
        string boardName,
        DeviceId deviceId,
        IEnumerable<OptionValue> configurations,
        TimeSpan timeout);
    IStaticBoardConfigurationService StaticBoardConfiguration { get; }
}

public interface IDeviceConnection : IDisposable
{
    DeviceState DeviceState { get; }

    event EventHandler<DataStreamEventArgs>? DataReceived;
    event EventHandler<DataInquireEventArgs>? DataInquire;
    void Send(DataChunk data);
    void Start();
    void Stop();
}
