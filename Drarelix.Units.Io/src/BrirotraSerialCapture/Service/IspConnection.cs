/*
 * Drives one serial device over a text and binary protocol. Connect opens the port, sends
 * unsubscribe and a config request, and reads messages until a JSON board config arrives; that
 * config fills the sensor and frame-count tables, which are indexed by channel. Subscribe then
 * starts a background reader thread and a one-second heartbeat timer, and sends a subscribe
 * command for the named sensor. ReadMessage peeks the first byte to tell data blobs, ERROR and OK
 * lines, separator bytes and JSON apart, and both Connect and the reader thread use it. State is
 * shared by the caller's thread, the reader thread and the timer.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using Brirotra;
using Drarelix.Viper.Object;
using Timer = System.Timers.Timer;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public class IspConnection : IIspConnection, IDisposable
    {
        /// <summary>
        /// Sizes the sensor, frame-count and subscription tables, which are indexed directly by
        /// channel id, so every channel id from the device must be 0 to 9.
        /// </summary>
        private const int MaxChannels = 10;
        /// <summary>
        /// Compared against the uppercased start of a line, so error replies match in any letter
        /// case; the text after these six characters becomes the error message.
        /// </summary>
        private const string ErrorResponse = "ERROR:";
        private const string OkResponse = "OK";

        private readonly SerialSensor[] _sensors;
        /// <summary>
        /// Frames per data blob for each channel. The value is taken from the first entry of that
        /// sensor's JSON shape, and ReadMessage uses it to size the blob.
        /// </summary>
        private readonly int[] _frameCount;
        /// <summary>
        /// One callback per channel id. A null entry means data for that channel is read and
        /// dropped, and Unsubscribe closes the connection once every entry is null.
        /// </summary>
        private readonly Action<SensorDataMessage>?[] _subscriptions;
        private Thread? _messageReadThread;
        private Timer? _heartbeatTimer;

        private readonly SerialPortConnection _connection;

        public SerialConnectionState State { get; private set; }

        public string Port => _connection.Port;

        public PortConfig PortConfig => _connection.PortConfig;

        public BoardConfig? BoardConfig { get; private set; }

        public string? ErrorMessage { get; private set; }

        public IspConnection(string port, PortConfig portConfig)
        {
            State = SerialConnectionState.Closed;
            ErrorMessage = null;

            _connection = new SerialPortConnection(port, portConfig);

            _sensors = new SerialSensor[MaxChannels];
            _frameCount = new int[MaxChannels];
            _subscriptions = new Action<SensorDataMessage>[MaxChannels];
        }

        /// <summary>
        /// Only a Closed connection does any work; in every other state the call returns at once,
        /// so repeated calls do nothing.
        /// </summary>
        public void Connect()
        {
            switch (State)
            {
                case SerialConnectionState.Closed:
                    _connection.Open();
                    State = SerialConnectionState.Init;
                    // Sent ahead of the config request; the loop below still skips data and OK
                    // replies that arrive before the config.
                    _connection.Write("unsubscribe\r\n");
                    _connection.Write("config?\r\n");
                    try
                    {
                        // Reads at most ten messages while waiting for the config. An ERROR reply
                        // marks the state Error, but the loop keeps reading, so a later config
                        // still sets Ready.
                        for (var i = 0; i < MaxChannels; i++)
                        {
                            var response = ReadMessage();
                            if (response is ErrorMessage _)
                            {
                                State = SerialConnectionState.Error;
                                continue;
                            }
                            if (response is SensorDataMessage || response is OkMessage)
                            {
                                continue;
                            }
                            
                            if (response is BoardConfig config)
                            {
                                BoardConfig = config;

                                // Clears both tables so a reconnect keeps no sensor or callback
                                // from an earlier config; channels the new config does not list
                                // stay null.
                                for (var j = 0; j < _sensors.Length; j++)
                                {
                                    _sensors[j] = null!;
                                    _subscriptions[j] = null!;
                                }
                                foreach (var sensor in config.Sensors)
                                {
                                    // Stored by channel id, not by list position, so ReadMessage
                                    // can find the sensor from the digit in a blob header.
                                    _sensors[sensor.Id] = sensor;
                                }

                                State = SerialConnectionState.Ready;
                                return;
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                    // Reached after ten messages without a config, or after a read or parse
                    // failure swallowed by the catch above. One such failure is a data blob for a
                    // channel with no loaded sensor. The port is then closed and disposed before
                    // the throw.
                    _connection.Close();
                    _connection.Dispose();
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

        public void Subscribe(string sensor, DeviceOptions options, Action<SensorDataMessage> callback)
        {
            // Connects on first use, so callers need not call Connect first; a failed connect
            // throws from here.
            if (State == SerialConnectionState.Closed)
            {
                Connect();
            }
            // The reader thread and heartbeat timer are created once and shared by all
            // subscriptions, and Close clears them so the next Subscribe starts new ones. The
            // thread starts after Connect, so its loop sees Ready; if the state is not Ready, the
            // thread exits at once.
            if (_messageReadThread == null)
            {
                _messageReadThread = new Thread(ProcessDataMessagesThread)
                {
                    IsBackground = true,
                    Name = "IspConnection MessageRead"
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

            // Checked after the thread and timer are started, so a connection left in Error still
            // throws here.
            if (State != SerialConnectionState.Ready)
            {
                throw new IOException($"Connection does not accept subscriptions. Current state is {State}"); 
            }

            // Names match case-insensitively under the current culture, and the first sensor with
            // a matching name wins.
            var id = BoardConfig!.Sensors.FirstOrDefault(x => string.Equals(x.Name, sensor, StringComparison.CurrentCultureIgnoreCase))?.Id;
            if (id == null)
            {
                throw new Exception("No sensor with name " + sensor + " found.");
            }

            // Each channel takes one callback; a second subscription to the same sensor is refused
            // instead of replacing the first.
            if (_subscriptions[id.Value] != null)
            {
                throw new Exception("Subscription already exist for sensor " + sensor + ". You can only use each sensor once.");
            }
            _subscriptions[id.Value] = callback;

            var sensorInfo = _sensors[id.Value];
            // The frequency is formatted with the invariant culture, so the decimal separator is a
            // dot. For channel 2 at 12.5 Hz this writes "subscribe,2,12.5" followed by CR LF.
            _connection.Write($"subscribe,{sensorInfo.Id},{sensorInfo.Frequency.ToString(CultureInfo.InvariantCulture)}\r\n");
        }

        public void Unsubscribe(string? sensorName = null)
        {
            try
            {
                // A null or blank name stops every channel with one command and clears the
                // callbacks of channels present in the loaded sensor table.
                if (string.IsNullOrWhiteSpace(sensorName))
                {
                    _connection.Write("unsubscribe\r\n");
                    foreach (var sensor in _sensors)
                    {
                        if (sensor != null!)
                        {
                            _subscriptions[sensor.Id] = null;
                        }
                    }
                }
                else
                {
                    // An unknown name throws, but the catch below swallows it, so the call still
                    // reaches the close check.
                    var id = BoardConfig!.Sensors.FirstOrDefault(x => string.Equals(x.Name, sensorName, StringComparison.CurrentCultureIgnoreCase))?.Id;
                    if (id == null)
                    {
                        throw new Exception("No sensor with name " + sensorName + " found.");
                    }
                    var sensorInfo = _sensors[id.Value];
                    _connection.Write($"unsubscribe,{sensorInfo.Id}\r\n");

                    _subscriptions[id.Value] = null;
                }
            }
            catch
            {
                // ignored
            }


            // Once no callback remains, the whole connection is closed, including the reader
            // thread and timer, so the next Subscribe reconnects.
            if (_subscriptions.All(x => x == null))
            {
                Close();
            }
        }

        public void Close()
        {
            // Set before the port is closed. The reader thread's read then fails, and its catch
            // sees Closed and returns without recording an error.
            State = SerialConnectionState.Closed;

            for (var i = 0; i < _subscriptions.Length; i++)
            {
                _subscriptions[i] = null;
            }

            _connection.Close();

            if (_messageReadThread != null)
            {
                // Interrupt only affects a thread that is waiting, sleeping or joining; the
                // reference is dropped either way, so Subscribe creates a fresh thread.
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
            _connection?.Dispose();
        }

        /// <summary>
        /// Runs on a timer thread every second and writes a bare CR LF while the state is Ready; in
        /// any other state the tick sends nothing.
        /// </summary>
        private void HeartbeatTimerTick(object? sender, ElapsedEventArgs e)
        {
            if (State == SerialConnectionState.Ready)
            {
                _connection.Write("\r\n");
            }
        }

        /// <summary>
        /// Runs on the background thread until the state leaves Ready, passing each data blob to
        /// its channel's callback.
        /// </summary>
        private void ProcessDataMessagesThread()
        {
            try
            {
                while (State == SerialConnectionState.Ready)
                {
                    var message = ReadMessage();
                    if (message is SensorDataMessage dataMessage)
                    {
                        // Looked up at dispatch time, so a callback set or cleared from another
                        // thread takes effect on the next blob; a null entry drops the data.
                        var callback = _subscriptions[dataMessage.Sensor.Id];
                       
                        callback?.Invoke(dataMessage);
                    }
                    else if (message is ErrorMessage errorMessage)
                    {
                        // A device error ends the loop and leaves the connection in Error.
                        // Subscribe then refuses new subscriptions until the connection is closed
                        // and reconnected.
                        ErrorMessage = errorMessage.Message;
                        State = SerialConnectionState.Error;
                        break;
                    }
                    else if (message is BoardConfig || message is OkMessage)
                    {
                    }
                    else
                    {
                        State = SerialConnectionState.Error;
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception e)
            {
                // Close sets Closed before closing the port, so a read failure caused by closing
                // is not reported as an error.
                if (State == SerialConnectionState.Closed)
                {
                    return;
                }
                ErrorMessage = e.Message;
                State = SerialConnectionState.Error;
            }
        }

        /// <summary>
        /// Peeks without consuming, so each branch decides how much to read. A first byte that no
        /// branch accepts throws with that byte still unread.
        /// </summary>
        private object ReadMessage()
        {
            var first = (char)_connection.PeekByte();

            switch (first)
            {
                case 'B': // Start of sensor data "Blob"
                {
                    _connection.ReadByte();
                    // The channel id is a single ASCII digit, so '3' gives 3.
                    var id = _connection.ReadByte() - '0';

                    var sensor = _sensors[id];
                    var frameCount = _frameCount[id];

                    if (sensor == null!)
                    {
                        throw new FormatException("Unexpected Data Package");
                    }

                    // Size is elements per frame times bytes per element times frames. A sensor
                    // with Flat 12, a 4-byte value type and a frame count of 8 reads 384 bytes.
                    // The frame count comes from the last parsed config.
                    var bytes = sensor.Shape.Flat * sensor.ValueType.ByteSize() * frameCount;
                    var data = _connection.ReadBytes(bytes);
                    return new SensorDataMessage(data, frameCount, sensor);
                }
                case 'E': // Start of error
                    {
                        // Only the prefix is peeked. On a match the whole line is read and the
                        // text after the prefix is returned; otherwise the switch falls through to
                        // the throw at the end.
                        if (_connection.PeekString(ErrorResponse.Length).ToUpper() == ErrorResponse)
                        {
                            var response = _connection.ReadLine();
                            return new ErrorMessage(response.Substring(ErrorResponse.Length));
                        }
                        break;
                    }
                case 'O': // Start of Ok
                    {
                        // On a match, the rest of the OK line is read and discarded.
                        if (_connection.PeekString(OkResponse.Length).ToUpper() == OkResponse)
                        {
                            var response = _connection.ReadLine();
                            return new OkMessage();
                        }
                        break;
                    }
                // Each separator byte is consumed on its own and reported as OK, so a CR LF pair
                // yields two OkMessage results.
                case '\0' or '\n' or '\r':
                    _connection.ReadByte();
                    return new OkMessage();
                case '{': // Start of JSON object
                    var json = ReadJsonObject();
                    // Property names match case-insensitively; input that does not parse to a JSON
                    // object throws FormatException.
                    var rootNode = (JsonNode.Parse(json, new JsonNodeOptions() { PropertyNameCaseInsensitive = true })?.AsObject()) ?? throw new FormatException("Failed to parse config");

                    var sensors = new List<SerialSensor>();
                    if (rootNode.TryGetPropertyValue("sensors", out var sensorsToken) && sensorsToken is JsonArray sensorsJson)
                    {
                        foreach (var node in sensorsJson.OfType<JsonObject>())
                        {
                            // A missing shape becomes [0], which gives a frame count of 0 and an
                            // empty sensor shape.
                            var shape = node["shape"].Deserialize<int[]>() ?? new int[1];
                            ImValueType datatype = ImValueType.Float32;
                            // A missing datatype falls back to "f32"; when parsing fails the value
                            // comes from TryParseShortName, not the Float32 set before it.
                            ValueTypeExtension.TryParseShortName(node["datatype"].Deserialize<string>() ?? "f32", out datatype);

                            var channel = node["channel"].Deserialize<int>();
                            // The first shape entry is the frames per blob, and the rest is the
                            // sensor shape: [8, 4, 3] gives a frame count of 8 and a shape of [4,
                            // 3]. The table is written during parsing, before Connect loads the
                            // new sensors.
                            _frameCount[channel] = shape.First();  // First shape is always frame count in legacy implemenation.

                            // The type falls back to "Unknown"; only the first rate is kept, and
                            // an empty rates array gives 0.
                            sensors.Add(new SerialSensor(node["type"].Deserialize<string>() ?? "Unknown",
                                new Shape(shape.Skip(1).ToArray()),
                                node["rates"].Deserialize<double[]>()!.FirstOrDefault(),
                                datatype,
                                channel));
                        }
                    }

                    // protocol_version is kept as its raw JSON text. The UTC parse time is stored
                    // as the config's timestamp, which SensorService uses for cache age.
                    return new BoardConfig(rootNode["device_name"].Deserialize<string>(),
                        rootNode["protocol_version"]!.ToString(),
                        rootNode["heartbeat_timeout"].Deserialize<double>(),
                        sensors.ToArray(),
                        DateTime.UtcNow, 
                        ProtocolType.BrirotraStreamingProtocol);
            }
            throw new FormatException("Failed to parse package");
        }

        /// <summary>
        /// Reads one byte at a time, each cast straight to a char, until the opening brace is
        /// balanced, so the caller must have peeked a '{' first. Braces inside strings are not
        /// counted, and a backslash inside a string escapes the next character, so {"a":"}"} ends
        /// at its last brace.
        /// </summary>
        private string ReadJsonObject()
        {
            var builder = new StringBuilder();
            var paren = 0;
            var insideString = false;
            var escaped = false;
            do
            {
                var c = (char)_connection.ReadByte();
                builder.Append(c);
                switch (c)
                {
                    case '\\' when insideString && !escaped:
                        escaped = true;
                        // continue jumps to the loop condition and skips the reset at the bottom,
                        // so the escape flag survives to the next character.
                        continue;
                    case '"' when !escaped:
                        insideString = !insideString;
                        continue;
                    case '{' when !insideString:
                        paren++;
                        continue;
                    case '}' when !insideString:
                        paren--;
                        continue;
                }
                // Any other character clears a pending escape. An escaped quote also reaches this
                // line, so it does not toggle the string state.
                escaped = false;
            } while (paren > 0);
            return builder.ToString();
        }
    }
}
