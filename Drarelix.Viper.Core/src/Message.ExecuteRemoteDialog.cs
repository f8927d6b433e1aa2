#nullable enable

using System.Reactive.Subjects;
using System.Reactive.Linq;
using Drarelix.Viper.Services.Api;
using Brirotra;

namespace Drarelix.Viper.Core
{
	/// <summary>
	/// The base class for the "messages" that controls send as inputs to the <see cref="MessageLoop"/> class.
	/// </summary>
	public abstract partial record Message
	{
        /// <summary>
        /// Writes an already formatted message to the output window.
        /// </summary>
		public sealed partial record WriteToOutputWindow;
		
		/// <summary>
		/// Cancels the execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record CancelInExecuteRemoteDialog() : Message(_CancelInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Resets the command line arguments to default, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record ResetCommandLineInExecuteRemoteDialog() : Message(_ResetCommandLineInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Saves the server and uri to the given path, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SaveServerInExecuteRemoteDialog(FileSystemPath ZipFilePath) : Message(_SaveServerInExecuteRemoteDialogTag);

		/// <summary>
		/// Sets the command line arguments for the execute remote, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetCommandLineInExecuteRemoteDialog(string? CommandLine) : Message(_SetCommandLineInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Sets if to deploy zip file with the viper, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetDeployServerInExecuteRemoteDialog(bool DeployServer) : Message(_SetDeployServerInExecuteRemoteDialogTag);

		/// <summary>
		/// Sets the first port for execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetFirstPortInExecuteRemoteDialog(int FirstPort) : Message(_SetFirstPortInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Sets the host for execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetHostInExecuteRemoteDialog(string? Host) : Message(_SetHostInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Sets the location for execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetLocationInExecuteRemoteDialog(string? Location) : Message(_SetLocationInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Sets the user for execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record SetUserInExecuteRemoteDialog(string? User) : Message(_SetUserInExecuteRemoteDialogTag);
		
		/// <summary>
		/// Starts the execution, called by the ExecuteRemote dialog
		/// </summary>
		public sealed partial record StartInExecuteRemoteDialog() : Message(_StartInExecuteRemoteDialogTag);
	}
}
