/*
 * Pairs raw bytes and a frame count with their sensor; equality compares the array reference.
 */
namespace Drarelix.Units.Io.BrirotraSerialCapture.Service;

public record SensorDataMessage(byte[] Data, int FrameCount, SerialSensor Sensor)
{
}
