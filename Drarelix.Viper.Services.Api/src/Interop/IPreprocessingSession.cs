using System.Threading;
using System.Threading.Tasks;
using Brirotra;

namespace  Drarelix.Viper.Services.Api.Interop;
/// <summary>
/// A Viper run-time object that provides the functionality necessary to run C code.
/// </summary>
public interface IPreprocessingSession
{
    /// <summary>
    /// Exposes the temporary working folder so callers can find files the session writes.
    /// </summary>
    string TempFolderPath { get; }

    /// <summary>
    /// Allows the asynchronous instantiation of the object.
    /// </summary>
    /// <returns>An awaitable task this is complete when the object has been initialized and can be run.</returns>
    Task InitializeAsync();

    /// <summary>
    /// Starts/run the session.
    /// </summary>
    Task StartAsync( CancellationToken cancellationToken );
    /// <summary>
    /// Completes when the running code exits; cancelling the token ends only the wait and does not
    /// stop the session, which StopAsync does.
    /// </summary>
    Task WaitForExitAsync( CancellationToken cancellationToken );

    /// <summary>
    /// Stops the session from running.
    /// </summary>
    Task StopAsync();
}
