/*
 * Connects a board device to the graph's IPC streams and relays data from the device to the graph.
 * InitializeAsync must run first: it maps each "streamN" argument to stream index N, connects
 * through the board service with a three-second timeout and subscribes to connection events.
 * StartAsync and StopWriteAsync then start and stop the connection, and DisposeAsync releases it
 * together with the graph streams.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Infrastructure.Api;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using static Drarelix.Viper.Model.Node;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Drarelix.Viper.Services.Interop
{
	public class DeviceInterop : IInterop, IAsyncDisposable
	{
		/// <summary>
		/// Graph-side streams, keyed by the index parsed from their argument name.
		/// </summary>
		private readonly Dictionary<int, IpcStream> _graphStreams = new();
		private readonly Dictionary<int, DeviceStream> _deviceStreams = new();

		private IDeviceConnection? _connection;

		public async ValueTask DisposeAsync()
		{
			_connection?.Dispose();

			// Iterates over a copy because entries are removed inside the loop.
			foreach (var (id, stream) in _graphStreams.ToArray())
			{
				await stream.DisposeAsync();
				_graphStreams.Remove(id);
			}
		}

		private void ConnectionOnDataReceived(object? sender, DataStreamEventArgs e)
		{
			if (_graphStreams.TryGetValue(e.DataChunk.StreamIndex, out var stream))
			{
				stream.Write(e.DataChunk.Payload);
			}
		}

		private void ConnectionOnDataInquire(object? sender, DataInquireEventArgs e)
		{
			if (_graphStreams.TryGetValue(e.DataInquire.StreamIndex, out var stream))
			{
				_deviceStreams.TryGetValue(e.DataInquire.StreamIndex, out _);
			}
		}

		public async Task InitializeAsync(IInteropContext context)
		{
			var args = context.RawArgs;
			var node = (Node.Device?)args["node"] ?? throw new NullReferenceException("Argument \"node\" not found!");
			var service = (IBoardService?)args["service"] ?? throw new NullReferenceException("Argument \"service\" not found!");
			var options = (List<OptionValue>?)args["options"] ?? throw new NullReferenceException("Argument \"options\" not found!");

			foreach (var (id, value) in args.Where(kvp => kvp.Value is IpcStream))
			{
				if (!id.StartsWith("stream") || value == null)
				{
					throw new FormatException("Unexpected stream name");
				}

				// For example "stream3" gives index 3. A duplicate index makes Add throw, and a
				// suffix that is not an integer makes Parse throw.
				var streamIndex = int.Parse(id[("stream".Length)..]);
				_graphStreams.Add(streamIndex, (IpcStream)value);
			}

			_connection = await service.ConnectDeviceAsync(node.BoardId, node.BoardName, node.DeviceId, options, TimeSpan.FromSeconds(3));

			// If no connection is returned, no events are hooked, and StartAsync and
			// StopWriteAsync do nothing.
			if (_connection != null)
			{
				foreach (var deviceStream in _connection.DeviceState.Streams)
				{
					_deviceStreams[deviceStream.Index] = deviceStream;
				}

				_connection.DataReceived += ConnectionOnDataReceived;
				_connection.DataInquire += ConnectionOnDataInquire;
			}
		}

		public async Task StopWriteAsync()
		{
			_connection?.Stop();
		}

		public Task StartAsync(CancellationToken cancellationToken)
		{
			_connection?.Start();
			return Task.CompletedTask;
		}
	}
}
