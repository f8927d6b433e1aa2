using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Drarelix.Viper.Services.Interop;

/// <summary>
/// The studio's end of a remote server's endpoint: a TCP stream to the server's host and port.
/// </summary>
public class TcpStream(string host, int port) : IpcStream
{
	private NetworkStream? _baseStream;

	public override void Connect(CancellationToken cancel)
	{
		// As a named pipe's client does, waits up to 10 seconds for the server to listen.
		var until = DateTime.UtcNow.AddSeconds(10);
		while (_baseStream == null)
		{
			try
			{
				_baseStream = new TcpClient(host, port).GetStream();
			}
			catch (SocketException) when (DateTime.UtcNow < until && !cancel.IsCancellationRequested)
			{
				Thread.Sleep(100);
			}
		}
	}

	public override void Flush() => _baseStream?.Flush();

	/// <summary>
	/// Before Connect, reads give the end of the stream and writes are discarded.
	/// </summary>
	public override int Read(byte[] buffer, int offset, int count) => _baseStream?.Read(buffer, offset, count) ?? 0;

	public override void Write(byte[] buffer, int offset, int count) => _baseStream?.Write(buffer, offset, count);

	public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

	public override void SetLength(long value) => throw new NotSupportedException();

	public override bool CanRead => _baseStream?.CanRead == true;
	public override bool CanSeek => false;
	public override bool CanWrite => _baseStream?.CanWrite == true;
	public override long Length => throw new NotSupportedException();
	public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
	public override bool IsConnected => _baseStream?.Socket.Connected == true;

	protected override void Dispose(bool disposing)
	{
		_baseStream?.Dispose();

		base.Dispose(disposing);
	}
}
