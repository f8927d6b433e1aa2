/*
 * Declares a handler that is given a stream configuration and processes data chunks and data
 * inquiries.
 */
using Protocol;

namespace DotNetCli;

public interface IStreamHandler
{
    void Start(StreamConfig stream);
    bool ProcessDataChunk(DataChunk data);
    bool ProcessDataInquire(DataInquire data);
}
