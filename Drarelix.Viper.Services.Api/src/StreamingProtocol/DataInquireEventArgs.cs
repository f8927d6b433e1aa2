/*
 * Event data carrying a single DataInquire, fixed at construction and read-only for handlers.
 */
using System;

namespace Drarelix.Viper.Services.Api.StreamingProtocol
{
    public class DataInquireEventArgs : EventArgs
    {
        public DataInquireEventArgs(DataInquire inquire)
        {
            DataInquire = inquire;
        }
        public DataInquire DataInquire { get; }
    }
}
