/*
 * Two immutable int-keyed dictionary levels: devices map to their options, and options map to
 * values paired with a type.
 */
using System.Collections.Immutable;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    public record DeviceOptionValue(SensorOptionsValueType Type, object Value);
    public record DeviceOptions(IImmutableDictionary<int, DeviceOptionValue> Options);
    public record DevicesConfig(IImmutableDictionary<int, DeviceOptions> Devices);
}
