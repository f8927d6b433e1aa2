/*
 * Base for streams that must be connected before use and can report whether they are.
 */
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Threading;

namespace Drarelix.Viper.Services.Interop;

public abstract class IpcStream : Stream
{
	public abstract void Connect(CancellationToken cancel);
	public abstract bool IsConnected { get; }
}
