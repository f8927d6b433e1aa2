/*
 * Chooses the IPC transport: named pipes, or a network host and first port.
 */
namespace Drarelix.Viper.Model
{
    public abstract record IpcConfig
    {
        public sealed record NamedPipes() : IpcConfig;
        public sealed record Network(string Host = "localhost", int FirstPort = 30234) : IpcConfig;
    }
}
