using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brirotra;
using Drarelix.Viper.Model;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// A service that can deploy and run C code on a remote target.
/// </summary>
public interface IRemoteDeploymentService
{
    /// <summary>
    /// Creates and saves a remote server that is ready to be deployed to a remote machine.
    /// </summary>
    /// <param name="codeFiles">The files with C code to be included in the server.</param>
    /// <param name="zipFilePath">The zip file to save the server to.</param>
    /// <param name="cancellationToken">Allows for cancellation of the operation.</param>
    /// <returns>An awaitable task which will be completed when the server has been saved.</returns>
    Task SaveRemoteServerAsync(
            IEnumerable<CodeFile> codeFiles,
            FileSystemPath zipFilePath,
            CancellationToken cancellationToken );

    /// <summary>
    /// Deploys a remote C server and runs it.
    /// </summary>
    /// <param name="codeFiles">The files with C code to be included in the server.</param>
    /// <param name="host">The host/IP address of the remote machine.</param>
    /// <param name="location">The directory to deploy the server to on the remote machine.</param>
    /// <param name="user">Username to log into the remote machine with.</param>
    /// <param name="commandLine">The command line arguments to run the remote server with.</param>
    /// <param name="cancellationToken">Allows for cancellation of the operation.</param>
    /// <returns>An awaitable task which will be completed when the operation has finished.</returns>
    Task DeployAndRunRemoteServerAsync(
        IEnumerable<CodeFile> codeFiles,
        string host,
        string location,
        string user,
        string commandLine,
        CancellationToken cancellationToken );
}
