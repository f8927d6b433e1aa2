/*
 * Tests two serial connection classes against a board played by the test. Each connection opens
 * the slave end of a pseudo-terminal as its port. The test reads and writes the master end. The
 * protobuf connection is driven through its handshake, capability parsing, subscribing, data
 * routing and error responses. It is also driven through a connect that times out and then
 * succeeds, and through a long silence in the stream. The text connection gets the same kind of
 * check with line commands and a JSON config. Each Connect runs on a task because it blocks until
 * the board answers.
 */
using System.Runtime.InteropServices;
using Brirotra;
using Drarelix.Units.Io.BrirotraSerialCapture.Service;
using Drarelix.Viper.Object;
using Google.Protobuf;
using Microsoft.Win32.SafeHandles;
using Protocol;
using RJCP.IO.Ports;

// The pseudo-terminals and the serial HDF5 library are not shared safely across threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Units.Tests;

/// <summary>
/// The connection talks length-delimited protobuf over a serial port; here the port is the far end
/// of a pseudo-terminal and the test plays the board on the near end.
/// </summary>
public class IspConnectionTests
{
    /// <summary>
    /// 115200 baud, 8 data bits, no parity, one stop bit, no flow control.
    /// </summary>
    private static readonly PortConfig Config = new(115200, 8, Parity.None, StopBits.One, FlowControl.None);

    [Fact]
    public void Reads_capabilities_streams_data_to_the_subscriber_and_stops_at_an_error_response()
    {
        using var board = PseudoTerminal.Open(out var port);
        using var connection = new IspConnectionTspWrapper(port, Config);

        var connect = Task.Run(connection.Connect);
        // The handshake order is fixed: a Stop for every device (-1), then a Capabilities request
        // for every device, before any answer is sent.
        Assert.Equal(-1, Request.Parser.ParseDelimitedFrom(board).Stop.Device);
        Assert.Equal(-1, Request.Parser.ParseDelimitedFrom(board).Capabilities.Device);
        Send(board, new Response { Capabilities = new BoardCapabilitiesResponse { Board = Board() } });
        // Wait returns false after 5 seconds without completing, which fails the assert instead of
        // hanging the run.
        Assert.True(connect.Wait(5000));

        Assert.Equal(SerialConnectionState.Ready, connection.State);
        Assert.Equal("1.2.0.7", connection.BoardConfig.ProtocolVersion);
        // The board's watchdog of 2500 appears as a heartbeat timeout of 2.5.
        Assert.Equal(2.5, connection.BoardConfig.HeartbeatTimeout);
        // The board also declares a playback device, but only the sensor device appears in
        // Sensors.
        var sensor = Assert.Single(connection.BoardConfig.Sensors);
        // S16 maps to Int16, the device id becomes the sensor id, and the stream frequency becomes
        // the sensor frequency.
        Assert.Equal(("accel", 2, ImValueType.Int16, 100.0), (sensor.Name, sensor.Id, sensor.ValueType, sensor.Frequency));
        Assert.Equal(new Shape(3), sensor.Shape);
        Assert.Equal(new[] { "x", "y", "z" }, sensor.Shape[0].IndexNames);

        var received = new TaskCompletionSource<SensorDataMessage>();
        // Subscribing by "ACCEL" reaches the device named "accel": the Start request that follows
        // names device 2.
        connection.Subscribe("ACCEL", new DeviceOptions(null), message => received.TrySetResult(message));
        Assert.Equal(2, Request.Parser.ParseDelimitedFrom(board).Start.Device);

        // One frame of three axes at two bytes each makes the six payload bytes.
        Send(board, new Response { Data = new DataChunk { Device = 2, FrameCount = 1, Payload = ByteString.CopyFrom(1, 0, 2, 0, 3, 0) } });
        Assert.True(received.Task.Wait(5000));
        Assert.Equal(new byte[] { 1, 0, 2, 0, 3, 0 }, received.Task.Result.Data);
        // The message points at the same sensor object held in BoardConfig.
        Assert.Same(sensor, received.Task.Result.Sensor);

        Send(board, new Response { Error = new ErrorResponse { ErrorMessage = "buffer overrun", ErrorCode = 7 } });
        // The error is handled on the connection's reading side, so the state is polled for up to
        // 5 seconds.
        Assert.True(SpinWait.SpinUntil(() => connection.State == SerialConnectionState.Error, 5000));
        Assert.Equal("buffer overrun", connection.ErrorMessage);
    }

    [Fact]
    public void An_error_response_to_the_capabilities_request_fails_the_connect()
    {
        using var board = PseudoTerminal.Open(out var port);
        using var connection = new IspConnectionTspWrapper(port, Config);

        var connect = Task.Run(connection.Connect);
        // The Stop and Capabilities requests are drained so the error arrives as the answer to the
        // capabilities request.
        Request.Parser.ParseDelimitedFrom(board);
        Request.Parser.ParseDelimitedFrom(board);
        Send(board, new Response { Error = new ErrorResponse { ErrorMessage = "busy" } });

        // Wait wraps the exception Connect threw, and the board's message is prefixed with "Device
        // said: ".
        var error = Assert.Throws<AggregateException>(() => connect.Wait(5000));
        Assert.Equal("Device said: busy", Assert.IsType<IOException>(error.InnerException).Message);
        Assert.Equal(SerialConnectionState.Error, connection.State);
    }

    [Fact]
    public void A_board_that_does_not_answer_leaves_the_connection_closed_so_it_can_connect_again()
    {
        using var board = PseudoTerminal.Open(out var port);
        using var connection = new IspConnectionTspWrapper(port, Config);

        var unanswered = Task.Run(connection.Connect);
        Request.Parser.ParseDelimitedFrom(board);
        Request.Parser.ParseDelimitedFrom(board);
        // With no answer, Connect fails with a TimeoutException inside the 5 second wait and
        // leaves the state Closed rather than Error.
        Assert.IsType<TimeoutException>(Assert.Throws<AggregateException>(() => unanswered.Wait(5000)).InnerException);
        Assert.Equal(SerialConnectionState.Closed, connection.State);

        // The board end reads only while the port is open again.
        var connect = Task.Run(connection.Connect);
        // The test waits for the state to leave Closed before it reads the requests of the second
        // attempt.
        Assert.True(SpinWait.SpinUntil(() => connection.State != SerialConnectionState.Closed, 5000));
        // The second attempt repeats the full handshake from the start.
        Assert.Equal(-1, Request.Parser.ParseDelimitedFrom(board).Stop.Device);
        Assert.Equal(-1, Request.Parser.ParseDelimitedFrom(board).Capabilities.Device);
        Send(board, new Response { Capabilities = new BoardCapabilitiesResponse { Board = Board() } });
        Assert.True(connect.Wait(5000));
        Assert.Equal(SerialConnectionState.Ready, connection.State);
    }

    [Fact]
    public void Streaming_goes_on_after_a_sensor_is_silent_for_longer_than_the_read_timeout()
    {
        using var board = PseudoTerminal.Open(out var port);
        using var connection = new IspConnectionTspWrapper(port, Config);
        var connect = Task.Run(connection.Connect);
        Request.Parser.ParseDelimitedFrom(board);
        Request.Parser.ParseDelimitedFrom(board);
        Send(board, new Response { Capabilities = new BoardCapabilitiesResponse { Board = Board() } });
        Assert.True(connect.Wait(5000));

        var received = new TaskCompletionSource<SensorDataMessage>();
        connection.Subscribe("accel", new DeviceOptions(null), message => received.TrySetResult(message));
        // This drains the Start request sent for the subscription.
        Request.Parser.ParseDelimitedFrom(board);
        // The sensor is silent for 2.5 seconds before its data arrives.
        Thread.Sleep(2500);

        Send(board, new Response { Data = new DataChunk { Device = 2, FrameCount = 1, Payload = ByteString.CopyFrom(1, 0, 2, 0, 3, 0) } });
        Assert.True(received.Task.Wait(5000));
        // The data still reaches the subscriber and the connection stays Ready.
        Assert.Equal(SerialConnectionState.Ready, connection.State);
    }

    /// <summary>
    /// WriteDelimitedTo puts a varint length before the message, which is the framing that
    /// ParseDelimitedFrom reads on the other side.
    /// </summary>
    private static void Send(Stream board, Response response)
    {
        response.WriteDelimitedTo(board);
        board.Flush();
    }

    /// <summary>
    /// One stream config is shared by the sensor (device 2) and the playback device (device 3).
    /// </summary>
    private static Protocol.Board Board()
    {
        var stream = new StreamConfig { Datatype = DataType.S16, Frequency = 100 };
        stream.Shape.Add(new Protocol.Dimension { Size = 3, Name = "Axis", Labels = { "x", "y", "z" } });
        var sensor = new Device { DeviceId = 2, Name = "accel", Type = DeviceType.Sensor, Streams = { stream } };
        var playback = new Device { DeviceId = 3, Name = "speaker", Type = DeviceType.Playback, Streams = { stream } };
        return new Protocol.Board
        {
            Name = "test board",
            ProtocolVersion = new Protocol.Version { Major = 1, Minor = 2, Revision = 7 },
            WatchdogTimeout = 2500,
            Devices = { sensor, playback }
        };
    }
}

/// <summary>
/// A pseudo-terminal pair from libc: the returned stream is the master end, and the slave device
/// path opens as a serial port.
/// </summary>
internal static class PseudoTerminal
{
    [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

    public static FileStream Open(out string slavePath)
    {
        // The Linux values of these flags: read-write, and the terminal does not become the
        // controlling terminal of the test process.
        const int O_RDWR = 0x2, O_NOCTTY = 0x100;
        var fd = posix_openpt(O_RDWR | O_NOCTTY);
        // The && chain calls grantpt and unlockpt only if every step before them succeeded.
        Assert.True(fd >= 0 && grantpt(fd) == 0 && unlockpt(fd) == 0);
        // Raw from the start, so nothing written before the port sets its own mode waits for a
        // line end or is echoed back.
        var termios = new byte[256];
        // The buffer is larger than the libc termios struct, so its size need not be known here;
        // only libc reads and writes it.
        Assert.True(tcgetattr(fd, termios) == 0);
        cfmakeraw(termios);
        Assert.True(tcsetattr(fd, 0, termios) == 0);
        // The slave device path the connection opens as its serial port.
        slavePath = Marshal.PtrToStringAnsi(ptsname(fd));
        // The handle owns the descriptor, so disposing the stream closes the master end. A buffer
        // size of 1 turns off FileStream buffering, so every write reaches the terminal at once.
        return new FileStream(new SafeFileHandle(fd, true), FileAccess.ReadWrite, 1);
    }
}

/// <summary>
/// The text protocol: commands as lines, the board's configuration as JSON, data as "B" blobs.
/// </summary>
public class IspTextConnectionTests
{
    [Fact]
    public void Reads_the_json_config_routes_blobs_to_the_subscriber_and_stops_at_an_error_line()
    {
        using var board = PseudoTerminal.Open(out var port);
        // The same 8N1 port settings at 115200 baud as the protobuf tests.
        using var connection = new IspConnection(port, new PortConfig(115200, 8, Parity.None, StopBits.One, FlowControl.None));

        var connect = Task.Run(connection.Connect);
        // The text handshake is an "unsubscribe" line, then "config?".
        Assert.Equal("unsubscribe", ReadLine(board));
        Assert.Equal("config?", ReadLine(board));
        // The reply is an "OK" line followed by the JSON config, which ends without a line break.
        Write(board, "OK\r\n{\"device_name\": \"board {1}\", \"protocol_version\": \"1.0\", \"heartbeat_timeout\": 2.0, " +
                     "\"sensors\": [{\"type\": \"mic\", \"channel\": 1, \"shape\": [4, 2], \"datatype\": \"s16\", \"rates\": [16000]}]}");
        Assert.True(connect.Wait(5000));

        Assert.Equal(SerialConnectionState.Ready, connection.State);
        Assert.Equal("board {1}", connection.BoardConfig.BoardName);
        var sensor = Assert.Single(connection.BoardConfig.Sensors);
        // Shape [4, 2] becomes a sensor shape of (2), the single rate becomes the frequency, and
        // "s16" maps to Int16.
        Assert.Equal(("mic", 1, ImValueType.Int16, 16000.0, new Shape(2)), (sensor.Name, sensor.Id, sensor.ValueType, sensor.Frequency, sensor.Shape));

        var received = new TaskCompletionSource<SensorDataMessage>();
        connection.Subscribe("mic", new DeviceOptions(null), message => received.TrySetResult(message));
        // The subscribe line names the channel and its rate.
        Assert.Equal("subscribe,1,16000", ReadLine(board));

        // The blob is 4 frames of 2 channels at 2 bytes each, 16 bytes in all, which gives the
        // FrameCount of 4 checked below.
        var blob = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
        // "B1" opens a blob for channel 1 with no line end, and the raw bytes follow directly.
        Write(board, "B1");
        board.Write(blob);
        Assert.True(received.Task.Wait(5000));
        Assert.Equal(blob, received.Task.Result.Data);
        Assert.Equal(4, received.Task.Result.FrameCount);

        Write(board, "ERROR:overflow\r\n");
        Assert.True(SpinWait.SpinUntil(() => connection.State == SerialConnectionState.Error, 5000));
        // The message is the text after the "ERROR:" prefix.
        Assert.Equal("overflow", connection.ErrorMessage);
    }

    private static void Write(Stream board, string text)
    {
        board.Write(System.Text.Encoding.ASCII.GetBytes(text));
        board.Flush();
    }

    /// <summary>
    /// The board end reads one byte at a time up to '\n', fails on end of stream, and drops a
    /// trailing '\r'.
    /// </summary>
    private static string ReadLine(Stream board)
    {
        var line = new System.Text.StringBuilder();
        int c;
        while ((c = board.ReadByte()) != '\n')
        {
            Assert.NotEqual(-1, c);
            line.Append((char)c);
        }
        return line.ToString().TrimEnd('\r');
    }
}
