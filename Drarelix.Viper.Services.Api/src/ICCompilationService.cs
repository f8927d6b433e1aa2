using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api.Interop;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// A service for compiling and running C code at Viper run time.
/// </summary>
public interface ICCompilationService
{
    /// <summary>
    /// Compiles C code and attached attachments to a binary (executable) file.
    /// </summary>
    /// <param name="code">The C code.</param>
    /// <param name="codePackages">The additional attachments to the C code.</param>
    /// <returns>An awaitable task which has as its result the location of the compiled binary file.</returns>
    Task<FileSystemPath> CompileCCodeAsync( 
        string code,
        IEnumerable<CodePackage> codePackages,
        CancellationToken cancellationToken,
        MessageDelegate? onMessage = null );

    /// <summary>
    /// Instantiates a <see cref="IPreprocessingSession"/> which can be started to run C code in a binary file.
    /// </summary>
    /// <param name="executionContext">The context of the graph execution.</param>
    /// <param name="serverPath">The location of the binary file.</param>
    /// <param name="outputWindowWriteLine">A callback to write any debug output from the execution to.</param>
    /// <returns>A <see cref="IPreprocessingSession"/> that can be started when the C code is to be run.</returns>
    IPreprocessingSession CreateRunCCodeAsyncTask(
            GraphExecutionContext executionContext,
            FileSystemPath serverPath,
            MessageDelegate outputWindowWriteLine );

    /// <summary>
    /// Start the execution of some C code.
    /// </summary>
    /// <param name="session">The session created.</param>
    /// <param name="token">A cancellation token.</param>
    Task<IPreprocessingSession> RunCCodeAsync(
        IPreprocessingSession session,
        CancellationToken token );

    /// <summary>
    /// Deletes a binary file.
    /// </summary>
    /// <param name="path">The path to the binary file.</param>
    void DeleteBinary( FileSystemPath path );
}
