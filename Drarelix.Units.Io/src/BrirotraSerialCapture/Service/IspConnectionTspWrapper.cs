/*
 * Implements the same connection contract as the text-protocol connection, but exchanges
 * length-delimited protobuf Request and Response messages over an RJCP serial port stream. Connect
 * stops streaming, asks for board capabilities, and builds the sensor table and BoardConfig from
 * the sensor devices that have exactly one stream. Subscribe starts a background reader thread and
 * a timer, then sends a Start request for the device. The reader parses responses and hands each
 * Data payload to the callback registered for its device id. All reads take a lock on the port
 * object, and Close sets State to Closed before closing the port.
 */
using System.Collections.Immutable;
using System.IO;
using System.Text.Json.Nodes;
using System.Timers;
using Google.Protobuf;
using Brirotra;
using Drarelix.Viper.Object;
using RJCP.IO.Ports;
using Timer = System.Timers.Timer;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public class IspConnectionTspWrapper : IIspConnection, IDisposable
    {
        /// <summary>
        /// Sizes the sensor and subscription tables, which are indexed by device id, so device ids
        /// must be 0 to 9.
        /// </summary>
        private const int MaxSensors = 10;

        private readonly SerialSensor[] _sensors;
        private readonly Action<SensorDataMessage>?[] _subscriptions;
        private Thread? _messageReadThread;
        private Timer? _heartbeatTimer;

        private readonly SerialPortStream _serialPort;

        public SerialConnectionState State { get; private set; }

        public string Port => _serialPort.PortName;

        public PortConfig PortConfig { get; private set; }

        public BoardConfig? BoardConfig { get; private set; }

        public string? ErrorMessage { get; private set; }


        public IspConnectionTspWrapper(string port, PortConfig portConfig)
        {
            State = SerialConnectionState.Closed;
            ErrorMessage = null;

            PortConfig = portConfig;
            // RTS or DTR is raised to match the flow-control setting. The two-second timeouts make
            // a read with no incoming data throw TimeoutException, which the reader loop treats as
            // a retry.
            _serialPort = new SerialPortStream(port, PortConfig.BaudRate, PortConfig.DataBits, PortConfig.Parity, PortConfig.StopBits)
            {
                RtsEnable = PortConfig.FlowControl == FlowControl.RtsCts,
                DtrEnable = PortConfig.FlowControl == FlowControl.DtrDsr,
                WriteTimeout = 2000,
                ReadTimeout = 2000
            };

            _sensors = new SerialSensor[MaxSensors];
            _subscriptions = new Action<SensorDataMessage>[MaxSensors];
        }

        /// <summary>
        /// Only a Closed connection does work; every other state returns immediately.
        /// </summary>
        public void Connect()
        {
            switch (State)
            {
                case SerialConnectionState.Closed:
                    // The port is opened only if it is not already open, so a Closed state with an
                    // open port does not fail here.
                    if (!_serialPort.IsOpen)
                    {
                        _serialPort.Open();
                    }

                    State = SerialConnectionState.Init;

                    // Uses device -1, the same value Unsubscribe sends when it stops every
                    // subscription. This request is sent ahead of the capabilities request, and
                    // Data replies that still arrive are skipped below.
                    var request = new Protocol.Request
                    {
                        Stop = new Protocol.StopRequest
                        {
                            Device = -1
                        }
                    };
                    request.WriteDelimitedTo(_serialPort);

                    var getCapabilitiesRequest = new Protocol.Request
                    {
                        Capabilities = new Protocol.BoardCapabilitiesRequest
                        {
                            Device = -1
                        }
                    };
                    getCapabilitiesRequest.WriteDelimitedTo(_serialPort);

                    // Pushes both requests out before the blocking reads below.
                    _serialPort.Flush();

                    try
                    {
                    // Reads at most ten responses. None and Data are skipped; Config or any
                    // unlisted case only leaves the switch, so the loop goes on.
                    for (var i = 0; i < MaxSensors; i++)
                    {
                        Protocol.Response response;
                        // Every read in this class holds this lock, so this read and the reader
                        // thread's reads never interleave on the stream.
                        lock (_serialPort)
                        {
                            response = Protocol.Response.Parser.ParseDelimitedFrom(_serialPort);
                        }
                        switch (response.ResponseTypeCase)
                        {
                            case Protocol.Response.ResponseTypeOneofCase.None:
                                continue;
                            case Protocol.Response.ResponseTypeOneofCase.Data:
                                continue;
                            case Protocol.Response.ResponseTypeOneofCase.Capabilities:
                            {
                                var board = response.Capabilities.Board;
                                // Clears both tables so a reconnect keeps nothing from an earlier
                                // board; ids the new board does not report stay null.
                                for (var j = 0; j < _sensors.Length; j++)
                                {
                                    _sensors[j] = null!;
                                    _subscriptions[j] = null!;
                                }
                                foreach (var device in board.Devices)
                                {
                                    // Devices of other types, or with zero or several streams, are
                                    // left out of the table and the config, so they cannot be
                                    // subscribed to by name.
                                    if (device.Type == Protocol.DeviceType.Sensor && device.Streams.Count == 1)
                                    {
                                        var id = device.DeviceId;
                                        var stream = device.Streams[0];

                                        ImValueType datatype;
                                        switch (stream.Datatype)
                                        {
                                            // Unknown maps to the default value type. A data type
                                            // outside the listed cases throws, which ends the
                                            // connect attempt through the catch below.
                                            case Protocol.DataType.Unknown:
                                                datatype = default;
                                                break;
                                            case Protocol.DataType.U8:
                                                datatype = ImValueType.UInt8;
                                                break;
                                            case Protocol.DataType.S8:
                                                datatype = ImValueType.Int8;
                                                break;
                                            case Protocol.DataType.U16:
                                                datatype = ImValueType.UInt16;
                                                break;
                                            case Protocol.DataType.S16:
                                                datatype = ImValueType.Int16;
                                                break;
                                            case Protocol.DataType.U32:
                                                datatype = ImValueType.UInt32;
                                                break;
                                            case Protocol.DataType.S32:
                                                datatype = ImValueType.Int32;
                                                break;
                                            case Protocol.DataType.F32:
                                                datatype = ImValueType.Float32;
                                                break;
                                            case Protocol.DataType.F64:
                                                datatype = ImValueType.Float64;
                                                break;
                                            default:
                                                throw new ArgumentOutOfRangeException();
                                        }
                                        var sensor = new SerialSensor(
                                            device.Name,
                                            ShapeFromProtocolShape(stream.Shape),
                                            stream.Frequency,
                                            datatype,
                                            id);
                                        // Stored at the device id, which Subscribe later sends in
                                        // Start and the reader uses to find the sensor for each
                                        // Data response.
                                        _sensors[id] = sensor;
                                    }
                                }

                                // The config lists only non-null table entries, in id order. The
                                // watchdog timeout is divided by 1000.0, so 2500 becomes 2.5.
                                BoardConfig = new BoardConfig(
                                    board.Name,
                                    ProtocolVersionToString(board.ProtocolVersion),
                                    board.WatchdogTimeout / 1000.0,
                                    _sensors.Where(x => x != null!).ToArray(),
                                    DateTime.UtcNow,
                                    ProtocolType.TensorStreamingProtocol
                                );

                                State = SerialConnectionState.Ready;
                                return;
                            }
                            case Protocol.Response.ResponseTypeOneofCase.Error:
                                // State is already Error here, so the catch below, which is
                                // filtered on Init, does not run for this exception. The port
                                // stays open and State stays Error.
                                State = SerialConnectionState.Error;
                                throw new IOException("Device said: " + response.Error.ErrorMessage);
                                
                            case Protocol.Response.ResponseTypeOneofCase.Config:
                                break;
                            default:
                                break;
                        }
                    }
                    }
                    catch (Exception) when (State == SerialConnectionState.Init)
                    {
                        // Parse failures and timeouts during Init close the port and reset the
                        // state to Closed before rethrowing, so a later Connect starts again from
                        // Closed.
                        if (_serialPort.IsOpen) _serialPort.Close();
                        State = SerialConnectionState.Closed;
                        throw;
                    }

                    // Reached when ten responses held no capabilities. The port is disposed here
                    // as well, which is why Close checks IsDisposed before touching it.
                    _serialPort?.Close();
                    _serialPort?.Dispose();
                    throw new Exception("Failed to receive config.");
                case SerialConnectionState.Closing:
                case SerialConnectionState.Init:
                case SerialConnectionState.Ready:
                case SerialConnectionState.Error:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Maps each protocol dimension, in order, to a Dimension with its size, name and labels; a
        /// null label list stays null.
        /// </summary>
        private static Shape ShapeFromProtocolShape(IEnumerable<Protocol.Dimension> shape)
        {
            return new Shape(shape.Select(d =>
            {
                var size = d.Size;
                var label = d.Name;
                var labels = d.Labels?.ToImmutableList();
                return new Dimension(size, label, labels);
            }).ToArray());
        }

        public void Subscribe(string sensor, DeviceOptions options, Action<SensorDataMessage> callback)
        {
            // Connects on first use. The thread and timer below are created once per open session
            // and cleared by Close.
            if (State == SerialConnectionState.Closed)
            {
                Connect();
            }
            if (_messageReadThread == null)
            {
                _messageReadThread = new Thread(ProcessDataMessagesThread)
                {
                    IsBackground = true,
                    Name = "IspConnectionTsp MessageRead"
                };
                _messageReadThread.Start();
            }
            if (_heartbeatTimer == null)
            {
                _heartbeatTimer = new Timer(1000);
                _heartbeatTimer.AutoReset = true;
                _heartbeatTimer.Elapsed += HeartbeatTimerTick;
                _heartbeatTimer.Start();
            }

            // Checked after the thread and timer start, so a connection left in Error or Init
            // still throws here.
            if (State != SerialConnectionState.Ready)
            {
                throw new IOException($"Connection does not accept subscriptions. Current state is {State}");
            }

            // Names match case-insensitively under the current culture, and the first matching
            // sensor gives the device id.
            var id = BoardConfig!.Sensors.FirstOrDefault(x => string.Equals(x.Name, sensor, StringComparison.CurrentCultureIgnoreCase))?.Id;
            if (id == null)
            {
                throw new Exception("No sensor with name " + sensor + " found.");
            }

            // Each device takes one callback; a second subscription to the same sensor is refused.
            if (_subscriptions[id.Value] != null)
            {
                throw new Exception("Subscription already exist for sensor " + sensor + ". You can only use each sensor once.");
            }
            _subscriptions[id.Value] = callback;

            var request = new Protocol.Request
            {
                Start = new Protocol.StartRequest
                {
                    Device = id.Value
                }
            };
            // Written without taking the lock, which only guards reads.
            request.WriteDelimitedTo(_serialPort);
        }

        public void Unsubscribe(string? sensor = null)
        {
            try
            {
                // A null or blank name clears every callback, then sends one Stop request for
                // device -1.
                if (string.IsNullOrWhiteSpace(sensor))
                {
                    for (var j = 0; j < _sensors.Length; j++)
                    {
                        _subscriptions[j] = null;
                    }
                    var request = new Protocol.Request
                    {
                        Stop = new Protocol.StopRequest
                        {
                            Device = -1
                        }
                    };
                    request.WriteDelimitedTo(_serialPort);
                }
                else
                {
                    // An unknown name throws, and the catch below swallows it, so the close check
                    // still runs.
                    var id = BoardConfig!.Sensors.FirstOrDefault(x => string.Equals(x.Name, sensor, StringComparison.CurrentCultureIgnoreCase))?.Id;
                    if (id == null)
                    {
                        throw new Exception("No sensor with name " + sensor + " found.");
                    }
                    var request = new Protocol.Request
                    {
                        Stop = new Protocol.StopRequest
                        {
                            Device = id.Value
                        }
                    };
                    request.WriteDelimitedTo(_serialPort);

                    _subscriptions[id.Value] = null;
                }
            }
            catch
            {
                // ignored
            }


            // With no callback left, the connection is closed, which stops the reader and timer;
            // the next Subscribe reconnects.
            if (_subscriptions.All(x => x == null))
            {
                Close();
            }
        }

        public void Close()
        {
            // Set first so that the reader's read, which fails once the port closes, finds Closed
            // in its catch and exits without recording an error.
            State = SerialConnectionState.Closed;

            for (var i = 0; i < _subscriptions.Length; i++)
            {
                _subscriptions[i] = null;
            }

            // IsDisposed is checked first because a failed Connect may already have disposed the
            // port.
            if (!_serialPort.IsDisposed && _serialPort.IsOpen) _serialPort.Close();

            if (_messageReadThread != null)
            {
                // Interrupt only affects a thread that is waiting, sleeping or joining; dropping
                // the reference lets the next Subscribe start a new thread.
                _messageReadThread.Interrupt();
                _messageReadThread = null;
            }
            if (_heartbeatTimer != null)
            {
                _heartbeatTimer?.Dispose();
                _heartbeatTimer = null;
            }
        }

        public void Dispose()
        {
            Close();
            _serialPort.Dispose();
        }

        /// <summary>
        /// Ticks send nothing on this protocol, unlike the text-protocol connection, which writes a
        /// line break each second.
        /// </summary>
        private void HeartbeatTimerTick(object? sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Loops while the state is Ready, parsing one delimited response per pass and passing Data
        /// payloads to their device's callback.
        /// </summary>
        private void ProcessDataMessagesThread()
        {
            try
            {
                while (State == SerialConnectionState.Ready)
                {
                    Protocol.Response response;
                    lock (_serialPort)
                    {
                        try
                        {
                            response = Protocol.Response.Parser.ParseDelimitedFrom(_serialPort);
                        }
                        catch (TimeoutException)
                        {
                            // A read timeout just retries. continue releases the lock and rechecks
                            // State, so an idle loop still notices when the state changes.
                            continue;
                        }
                    }
                    switch (response.ResponseTypeCase)
                    {
                        // break only leaves the switch; the while condition then sees Error and
                        // ends the loop.
                        case Protocol.Response.ResponseTypeOneofCase.Error:
                            ErrorMessage = response.Error.ErrorMessage;
                            State = SerialConnectionState.Error;
                            break;
                        case Protocol.Response.ResponseTypeOneofCase.Data:
                        {
                            var id = response.Data.Device;
                            var frameCount = response.Data.FrameCount;
                            // The payload bytes are copied into a new array. The sensor comes from
                            // the table by device id, and the frame count comes from the response,
                            // not from the shape.
                            var dataMessage = new SensorDataMessage(response.Data.Payload.Span.ToArray(), frameCount, _sensors[id]);

                            // Data for a device with no callback is dropped.
                            var callback = _subscriptions[id];
                            callback?.Invoke(dataMessage);
                            break;
                        }
                        default:
                            // A response case this class does not handle ends the loop through the
                            // catch, which leaves State at Error.
                            throw new ArgumentOutOfRangeException();
                        case Protocol.Response.ResponseTypeOneofCase.None:
                            break;
                        case Protocol.Response.ResponseTypeOneofCase.Capabilities:
                            break;
                        case Protocol.Response.ResponseTypeOneofCase.Config:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Close sets Closed before closing the port, so a failure caused by closing is not
                // recorded as an error.
                if (State == SerialConnectionState.Closed)
                {
                    return;
                }
                ErrorMessage = e.Message;
                State = SerialConnectionState.Error;
            }
        }

        private string ProtocolVersionToString(Protocol.Version version)
        {
            return version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
        }
    }
}
