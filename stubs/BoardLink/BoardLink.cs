// Stand-in for the boards' link layer: the serial and Wi-Fi transport to the firmware of the
// sensor boards. The boards are devices this machine does not have, so the scanner finds none
// and no link opens.
namespace BoardLink;

/// <summary>A board as its firmware describes itself.</summary>
public sealed record BoardInfo(Guid Id, string Name, string ConnectionDescription, Version FirmwareVersion, Version ProtocolVersion, IReadOnlyList<DeviceInfo> Devices);

/// <summary>A sensor or actuator on a board, with the streams it has once configured.</summary>
public sealed record DeviceInfo(int Id, string Name, string Description, IReadOnlyList<StreamInfo> Streams);

public sealed record StreamInfo(int Index, string Name, bool IsOutput, int[] Shape, double Frequency);

/// <summary>One frame block a board sent for a stream.</summary>
public sealed record Frame(int DeviceId, int StreamIndex, int FrameCount, int FrameNumber, byte[] Payload);

public interface IBoardLink : IDisposable
{
    event Action<Frame>? FrameReceived;
    DeviceInfo Configure(int deviceId, IReadOnlyDictionary<string, string> options);
    void Start();
    void Stop();
    void Send(Frame frame);
}

public static class BoardScanner
{
    /// <summary>The boards on the serial ports and at the given Wi-Fi addresses: none here.</summary>
    public static IReadOnlyList<BoardInfo> Scan(IEnumerable<(string Address, int Port)> wifiBoards) => [];

    /// <summary>Opens a link to a board that <see cref="Scan"/> found.</summary>
    public static IBoardLink Open(Guid boardId, TimeSpan timeout) =>
        throw new IOException($"Board {boardId} is not connected.");

    public static bool Reset(Guid boardId, TimeSpan timeout) => false;
}
