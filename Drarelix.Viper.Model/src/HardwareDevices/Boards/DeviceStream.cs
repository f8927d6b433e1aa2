using System;
using Brirotra;
using Drarelix.Viper.Object;

namespace Drarelix.Viper.Model.HardwareDevices.Boards
{
    /// <summary>
    /// A stream of data on the device.
    /// </summary>
    public sealed record DeviceStream(
        int Index,
        string Name,
        StreamDirection Direction,
        Shape Shape,
        ImValueType DataType,
        double Frequency,
        int MaxFrameCount,
        string Unit,
        int CurrentFrame,
        int FramesDropped,
        float Scale,
        long Offset,
        int Shift);
}
