/*
 * Wraps a named pipe client to the local machine as an IpcStream. The inner pipe exists only after
 * Connect, so until then the object acts as an empty stream. Reads and lengths return 0,
 * capability checks return false, and writes, flushes and position changes do nothing.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Threading;

namespace Drarelix.Viper.Services.Interop;

public class NamedPipeStream : IpcStream
{
	private NamedPipeClientStream? _baseStream;

	private readonly bool _writable;
	private readonly string _id;

	public NamedPipeStream(string id, bool writable)
	{
		_id = id;
		_writable = writable;
	}

	public override void Connect(CancellationToken cancel)
	{
		_baseStream = new NamedPipeClientStream(".", _id, _writable ? PipeDirection.In : PipeDirection.Out);
		// Waits up to ten seconds for the server, and the pipe library throws a TimeoutException
		// if none appears.
		_baseStream.Connect(TimeSpan.FromSeconds(10));
	}

	public override void Flush()
	{
		_baseStream?.Flush();
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		// A read after the pipe drops also returns 0, which callers see as end of stream.
		if (_baseStream?.IsConnected != true) return 0;
		return _baseStream.Read(buffer, offset, count);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		return _baseStream?.Seek(offset, origin) ?? 0;
	}

	public override void SetLength(long value)
	{
		_baseStream?.SetLength(value);
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		_baseStream?.Write(buffer, offset, count);
	}

	public override bool CanRead => _baseStream?.CanRead == true;
	public override bool CanSeek => _baseStream?.CanSeek == true;
	public override bool CanWrite => _baseStream?.CanWrite == true;
	public override long Length => _baseStream?.Length ?? 0;
	public override bool IsConnected => _baseStream?.IsConnected == true;

	public override long Position
	{
		get => _baseStream?.Position ?? 0;
		set
		{
			if (_baseStream != null)
			{
				_baseStream.Position = value;
			}
		}
	}

	public override void Close()
	{
		_baseStream?.Close();
	}

	protected override void Dispose(bool disposing)
	{
		_baseStream?.Dispose();

		base.Dispose(disposing);
	}

	public override string ToString()
	{
		return "IPC " + _id;
	}
}
