/*
 * Describes one IPC endpoint bound to a named parameter, with its writability, index and key.
 */
using System;

namespace Drarelix.Viper.Model
{
    public record IpcEndpointConfig(
        IpcConfig IpcConfig,
        string ParameterName,
        bool IsWritable,
        int EndpointIndex,
        Guid Key
    );
}
