/*
 * Emits the open and close calls for one IPC endpoint into a linked graph. For named pipes or a
 * local network connection, an open call goes into the graph's Init body and a matching ipc_close
 * call into its Destructor body, and both use the same handle expression. Any other transport kind
 * adds nothing.
 */
using Drarelix.Viper.Model;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;

namespace Drarelix.Viper.Services.Build;

internal static class BuildIpcEndpoint
{
	/// <summary>
	/// Both calls are built through CallHelper with one parser. The close call reuses the handle
	/// passed in, so whatever the open call writes to it is what gets closed.
	/// </summary>
	public static void InjectCode(LinkedGraph graph, IpcEndpointConfig config, Object.Expressions.Tensor handle)
	{
		var parser = new ImunitExpressionParser();

		if (config.IpcConfig is IpcConfig.NamedPipes)
		{
			// Create open-pipe call

			var openCall = CallHelper.CreateCall(parser, "ipc_open_pipe", "Drarelix.Units.Base.Ipc", "ipc_win_pipe.h:ipc_open_pipe",
				("handle", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, handle),
				("path", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, new StringConstant($@"\\.\pipe\{config.Key}")),
				("writable", ParameterAttributes.None, new BoolConstant(config.IsWritable)));

			graph.Init.Body.Add(openCall);

			// Create close call

			var closeCall = CallHelper.CreateCall(parser, "ipc_close", "Drarelix.Units.Base.Ipc", "ipc.h:ipc_base",
				("handle", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, handle));

			graph.Destructor.Body.Add(closeCall);
		}
		else if (config.IpcConfig is IpcConfig.Network(_, var port))
		{
			// Create open-network call

			var openCall = CallHelper.CreateCall(parser, "ipc_open_network", "Drarelix.Units.Base.Ipc", "ipc_socket.h:ipc_open_network",
				("handle", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, handle),
				("port", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, new Int32Constant(port + config.EndpointIndex)),
				("address", ParameterAttributes.None, new StringConstant("localhost")),
				("writable", ParameterAttributes.None, new BoolConstant(config.IsWritable)));

			graph.Init.Body.Add(openCall);

			// Create close call

			var closeCall = CallHelper.CreateCall(parser, "ipc_close", "Drarelix.Units.Base.Ipc", "ipc.h:ipc_base",
				("handle", ParameterAttributes.Output | ParameterAttributes.None | ParameterAttributes.None, handle));

			graph.Destructor.Body.Add(closeCall);
		}
	}
}
