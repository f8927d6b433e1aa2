/*
 * Immutable record of a board's name, protocol, heartbeat timeout, sensors and time.
 */
using System;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service;

public record BoardConfig(string BoardName, string ProtocolVersion, double HeartbeatTimeout, SerialSensor[] Sensors, DateTime Time, ProtocolType ProtocolType)
{
}
