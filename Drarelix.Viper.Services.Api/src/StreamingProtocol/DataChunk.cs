/*
 * Stream data tagged by device, stream index and frame; array members compare by reference under
 * record equality.
 */
namespace Drarelix.Viper.Services.Api.StreamingProtocol;

public sealed record DataChunk(int DeviceId, int StreamIndex, int FrameCount, int FrameNumber, byte[] Payload, Timestamp[] Timestamps);
