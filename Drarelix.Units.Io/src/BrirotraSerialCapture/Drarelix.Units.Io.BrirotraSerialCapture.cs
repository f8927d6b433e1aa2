/*
 * Connects a serial board to the data graph in three ways. GetShapeAndType reports a sensor's
 * shape, value type and rate, UpdateUiAsync fills the port and sensor pick lists, and an instance
 * streams samples. Both static paths parse parity, stop bits and flow control from their names and
 * query the shared SensorServiceSingleton. An instance must get InitializeAsync before StartAsync.
 * InitializeAsync opens the connection and stores the output stream and sensor name. StartAsync
 * then copies each received message's bytes to that stream until StopWriteAsync unsubscribes and
 * DisposeAsync releases both.
 */
using System.Collections.Immutable;
using System.Text.RegularExpressions;

using Drarelix.Units.Io.BrirotraSerialCapture.Service;
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;

using Brirotra;

namespace Drarelix.Units.Io.BrirotraSerialCapture;

public class BrirotraSerialCapture : IInterop, IAsyncDisposable
{
    /// <summary>
    /// Parameter keys read by InitializeAsync. UpdateUiAsync builds equal ids from the same
    /// strings, so a renamed key must change in both places.
    /// </summary>
    public static readonly ParameterId Port = new("port");
    public static readonly ParameterId BaudRate = new("baud_rate");
    public static readonly ParameterId DataBits = new("data_bits");
    public static readonly ParameterId StopBits = new("stop_bits");
    public static readonly ParameterId Parity = new("parity");
    public static readonly ParameterId Sensor = new("sensor");
    public static readonly ParameterId SampleRate = new("sample_rate");
    public static readonly ParameterId DataPipe = new("data_pipe");
    public static readonly ParameterId FlowControl = new("flow_control");

    /// <summary>
    /// Set by InitializeAsync, used by the StartAsync callback and cleared by DisposeAsync; while
    /// they are null, StartAsync subscribes nothing and writes nothing.
    /// </summary>
    private Stream? _stream;
    private IIspConnection? _connection;
    private string? _sensorName;

    /// <summary>
    /// Throws ArgumentException when parity, stop bits or flow control is not an enum name. Falls
    /// back to a one-element s16 shape at rate 1 when no sensor name is given, the board config
    /// can't be read, or no sensor matches.
    /// </summary>
    public static ValueCollection GetShapeAndType(string port, int baud, string parity, int databits, string stopbits, string flowControl, string? sensorName, IDictionary<string, string>? options)
    {
        if (!Enum.TryParse(parity, out RJCP.IO.Ports.Parity parityValue))
        {
            throw new ArgumentException($"Invalid parity value {parity}.", "parityValue");
        }

        if (!Enum.TryParse(stopbits, out RJCP.IO.Ports.StopBits stopBitsValue))
        {
            throw new ArgumentException($"Invalid stop bits value {stopbits}.", nameof(stopBitsValue));
        }

        if (!Enum.TryParse(flowControl, out FlowControl flowControlValue))
        {
            throw new ArgumentException($"Invalid flow control value {flowControl}.", nameof(flowControl));
        }

        PortConfig portConfig = new(baud, databits, parityValue, stopBitsValue, flowControlValue);

        SerialSensor? chosenSensor = null;
        if (sensorName != null)
        {
            // ParseSettingsDict throws on a malformed key or value, so a bad options entry fails
            // this call before the board is queried.
            var deviceConfig = ParseSettingsDict(options);

            // The name match ignores case under the current culture. SingleOrDefault throws if two
            // sensors match, for example "Temp" and "temp".
            chosenSensor = SensorServiceSingleton.Instance.ReadConfigCached(port, portConfig, TimeSpan.FromSeconds(5), ProtocolType.BrirotraStreamingProtocol)
                            ?.Sensors.SingleOrDefault(x => string.Equals(x.Name, sensorName, StringComparison.CurrentCultureIgnoreCase));
        }

        if (chosenSensor != null)
        {
            return new ValueCollection()
            {
                { "shape", chosenSensor.Shape },
                { "type", chosenSensor.ValueType.GetShortName() },
                { "rate", chosenSensor.Frequency },
            };
        }
        else
        {
            return new ValueCollection()
            {
                { "shape", new Shape(1) },
                { "type", "s16" },
                { "rate", 1 },
            };
        }
    }

    public Task InitializeAsync(IInteropContext context)
    {
        string port = context.GetParameterValue<string>(Port);
        int baudRate = context.GetParameterValue<int>(BaudRate);
        int dataBits = context.GetParameterValue<int>(DataBits);
        // The enums arrive as names, as GetShapeAndType and UpdateUiAsync parse them.
        RJCP.IO.Ports.StopBits stopBits = Enum.Parse<RJCP.IO.Ports.StopBits>(context.GetParameterValue<string>(StopBits));
        RJCP.IO.Ports.Parity parity = Enum.Parse<RJCP.IO.Ports.Parity>(context.GetParameterValue<string>(Parity));
        FlowControl flowControl = Enum.Parse<FlowControl>(context.GetParameterValue<string>(FlowControl));
        // The stream comes from the data_pipe parameter and is disposed by DisposeAsync, so this
        // unit ends up closing it.
        _stream = context.GetParameterValue<Stream>(DataPipe);
        _sensorName = context.GetParameterValue<string>(Sensor);

        PortConfig config = new(BaudRate: baudRate, DataBits: dataBits, Parity: parity, StopBits: stopBits, FlowControl: flowControl);
        _connection = SensorServiceSingleton.Instance.Connect(port, config, ProtocolType.BrirotraStreamingProtocol);

        return Task.CompletedTask;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Does nothing if InitializeAsync has not run, because _connection is still null.
        _connection?.Subscribe(_sensorName, new DeviceOptions(null), message =>
        {
            // The byte count is frames × flattened shape × value size. With 4 frames, a shape that
            // flattens to 3 elements and a 2-byte value type, 4 × 3 × 2 = 24 bytes are written
            // from the start of message.Data.
            _stream?.Write(message.Data, 0, message.FrameCount * message.Sensor.Shape.Flat * message.Sensor.ValueType.ByteSize());
        });
        return Task.CompletedTask;
    }

    public Task StopWriteAsync()
    {
        _connection?.Unsubscribe(null);

        return Task.CompletedTask;
    }

    public static Task UpdateUiAsync(IUiActionContext actionContext)
    {
        // Local ids built from the same strings as the static fields, plus device_settings, which
        // only this method reads.
        var Port = new ParameterId("port");
        var Sensor = new ParameterId("sensor");
        var BaudRate = new ParameterId("baud_rate");
        var DataBits = new ParameterId("data_bits");
        var Parity = new ParameterId("parity");
        var StopBits = new ParameterId("stop_bits");
        var FlowControl = new ParameterId("flow_control");
        var DeviceSettings = new ParameterId("device_settings");

        actionContext.StateSnapshot.TryGetParameterValue(BaudRate, out int baudRate);
        actionContext.StateSnapshot.TryGetParameterValue(DataBits, out int dataBits);
        actionContext.StateSnapshot.TryGetParameterValue(Parity, out string? parity);
        actionContext.StateSnapshot.TryGetParameterValue(StopBits, out string? stopBits);
        actionContext.StateSnapshot.TryGetParameterValue(FlowControl, out string? flowControl);
        actionContext.StateSnapshot.TryGetParameterValue(Sensor, out string? sensor);
        actionContext.StateSnapshot.TryGetParameterValue(Port, out string? portName);

        actionContext.StateSnapshot.TryGetParameterValue(DeviceSettings, out Dictionary<string, string>? deviceSettingsDict);

        IReadOnlyDictionary<string, string> ports = SensorService.GetPortNames();

        var portContract = new ParameterValueContract.String(null,
            new ValueOptions<string>(Options: ports.Select(p => new ValueOption<string>(p.Value, p.Key)).ToImmutableArray()),
            IsPassword: false
        );

        // If any of the three enums fails to parse, the method returns before dispatching, so
        // neither contract is applied, including the port list already built.
        if (!Enum.TryParse(parity, out RJCP.IO.Ports.Parity parityValue))
        {
            return Task.CompletedTask;
        }

        if (!Enum.TryParse(stopBits, out RJCP.IO.Ports.StopBits stopBitsValue))
        {
            return Task.CompletedTask;
        }

        if (!Enum.TryParse(flowControl, out FlowControl flowControlValue))
        {
            return Task.CompletedTask;
        }

        PortConfig config = new(BaudRate: baudRate, DataBits: dataBits, Parity: parityValue, StopBits: stopBitsValue, FlowControl: flowControlValue);
        // Reads the board's sensors with a five-second timeout. A null config, or a null sensor
        // list, gives an empty sensor option list below.
        BoardConfig? deviceConfig = SensorServiceSingleton.Instance.ReadConfigCached(portName, config, TimeSpan.FromSeconds(5), ProtocolType.BrirotraStreamingProtocol);
        var sensors = deviceConfig?.Sensors;
        var sensorContract = new ParameterValueContract.String(null,
            new ValueOptions<string>(
                Options: sensors is not null ? sensors.Select(s => new ValueOption<string>(s.Name.Capitalize(), s.Name)).ToImmutableArray() : ImmutableArray<ValueOption<string>>.Empty
            ),
            IsPassword: false
        );

        // Both overrides go in one transaction, so the port and sensor lists are replaced
        // together.
        actionContext.DispatchTransaction(transaction =>
        {
            transaction.OverrideNodeInputParameterContract(Port, portContract);
            transaction.OverrideNodeInputParameterContract(Sensor, sensorContract);
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Turns keys such as "device[2].setting[0].int" with value "7" into device 2, setting 0,
    /// Integer 7. A null dictionary gives an empty config.
    /// </summary>
    private static DevicesConfig ParseSettingsDict(IDictionary<string, string>? settings)
    {
        Regex regex = new Regex(@"device\[(\d+)\]\.setting\[(\d+)\]\.(\w+)");

        ImmutableDictionary<int, DeviceOptions>.Builder optionsBuilder = ImmutableDictionary.CreateBuilder<int, DeviceOptions>();

        if (settings is null)
        {
            return new DevicesConfig(optionsBuilder.ToImmutable());
        }

        foreach (var (key, value) in settings)
        {
            Match match = regex.Match(key);

            // A key that does not contain the device/setting/type pattern throws, so one bad entry
            // aborts the whole parse.
            if (!match.Success)
            {
                throw new ArgumentException("Invalid key format", nameof(key));
            }

            int deviceNumber = int.Parse(match.Groups[1].Value);
            int settingNumber = int.Parse(match.Groups[2].Value);
            string valueTypeStr = match.Groups[3].Value.ToLower();

            SensorOptionsValueType valueType;
            object parsedValue;

            // Only int, bool and float suffixes are accepted, in any case, because the suffix is
            // lowered first. Values parse with the current culture and throw on bad text.
            switch (valueTypeStr)
            {
                case "int":
                    valueType = SensorOptionsValueType.Integer;
                    parsedValue = int.Parse(value);
                    break;
                case "bool":
                    valueType = SensorOptionsValueType.Boolean;
                    parsedValue = bool.Parse(value);
                    break;
                case "float":
                    valueType = SensorOptionsValueType.Float;
                    parsedValue = float.Parse(value);
                    break;
                default:
                    throw new ArgumentException("Unknown value type", nameof(valueTypeStr));
            }

            var newValue = new DeviceOptionValue(valueType, parsedValue);

            // The first setting seen for a device starts from an empty option map.
            if (!optionsBuilder.TryGetValue(deviceNumber, out DeviceOptions? deviceOptions))
            {
                deviceOptions = new DeviceOptions(ImmutableDictionary<int, DeviceOptionValue>.Empty);
            }

            // Settings for a device accumulate across keys. device[0].setting[0].int=5 followed by
            // device[0].setting[1].bool=true leaves device 0 with settings 0 and 1.
            // ImmutableDictionary.Add throws if a setting number reappears for that device with a
            // different value.
            var newDeviceDictionary = deviceOptions?.Options?.Add(settingNumber, newValue) ?? ImmutableDictionary<int, DeviceOptionValue>.Empty.Add(settingNumber, newValue);

            optionsBuilder[deviceNumber] = new DeviceOptions(newDeviceDictionary);
        }

        return new DevicesConfig(optionsBuilder.ToImmutable());
    }

    public async ValueTask DisposeAsync()
    {
        // The stream is released and nulled first. A message delivered later then skips the write
        // through the null check in StartAsync's callback.
        if (_stream != null)
        {
            await _stream.DisposeAsync();
            _stream = null;
        }

        // Waits 100 ms after releasing the stream before the connection is disposed.
        await Task.Delay(100);

        _connection?.Dispose();
        _connection = null;
    }
}
