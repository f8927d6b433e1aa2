using System;

namespace Drarelix.Viper.Services.Api.StreamingProtocol
{
    /// <summary>
    /// Config of WifiBoard
    /// </summary>
    /// <param name="Id">Id of WifiBoard</param>
    /// <param name="Address">Address of WifiBoard</param>
    /// <param name="Port">Port of WifiBoard</param>
    public sealed record WifiBoardConfig(Guid Id, string Address, int Port);
}
