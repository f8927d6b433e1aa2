/*
 * Event data carrying one DataChunk, set by the constructor and never reassigned afterward.
 */
using System;

namespace Drarelix.Viper.Services.Api.StreamingProtocol
{
    public class DataStreamEventArgs : EventArgs
    {
        public DataStreamEventArgs(DataChunk dataChunk)
        {
            DataChunk = dataChunk;
        }

        public DataChunk DataChunk { get; }
    }
}
