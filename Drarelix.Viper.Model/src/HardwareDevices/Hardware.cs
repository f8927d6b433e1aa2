using System.Linq;
using GalnoZo.Embryo.Entities;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

namespace Drarelix.Viper.Model.HardwareDevices;

/// <summary>
/// Immutable root of connected hardware. Both collections are keyed by their ids, so a board or
/// camera is found by id, while a board found by name needs a scan.
/// </summary>
public sealed record Hardware(
    EntityCollection<BoardId, Board> Boards,
    EntityCollection<CameraId, Camera> Cameras)
{
    /// <summary>
    /// Looks up the device with <paramref name="deviceId"/> at the board with <paramref name="boardId"/>.
    /// Returns null if the board or device is not found.
    /// </summary>
    /// <param name="boardId">The board to search.</param>
    /// <param name="deviceId">The device to find.</param>
    public Device? FindDevice(BoardId boardId, DeviceId deviceId) => Boards.TryGet(boardId, out var board)
        ? board.Devices.TryGet(deviceId, out var device) ? device : null
        : null;

    /// <summary>
    /// Looks up the device with <paramref name="deviceId"/> at the board with <paramref name="boardName"/>.
    /// Returns null if the board or device is not found.
    /// </summary>
    /// <param name="boardName">The name of the board to search.</param>
    /// <param name="deviceId">The device to find.</param>
    public Device? FindDevice(string boardName, DeviceId deviceId)
    {
        // Linear scan by name, not by key. With duplicate names the first match in collection
        // order wins; with none, the null-forgiving cast still yields null.
        Board board = Boards.Entities.Values.FirstOrDefault(x => x.Name == boardName)!;
        // A missing board and a missing device both give null, as in the id overload.
        if (board is null) return null;

        return board.Devices.TryGet(deviceId, out var device) ? device : null;
    }
}
