/*
 * Holds the serial settings used to open or read a board, and the name, shape, frequency, value
 * type and id of one board sensor.
 */
using Drarelix.Viper.Object;

using Brirotra;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service;

public record PortConfig(int BaudRate, int DataBits, RJCP.IO.Ports.Parity Parity, RJCP.IO.Ports.StopBits StopBits, FlowControl FlowControl)
{
    public override string ToString()
    {
        return $"{this.BaudRate}, {this.DataBits}, {this.Parity}, {this.StopBits} ({this.FlowControl})";
    }
}

public record class SerialSensor(string Name, Shape Shape, double Frequency, ImValueType ValueType, int Id);
