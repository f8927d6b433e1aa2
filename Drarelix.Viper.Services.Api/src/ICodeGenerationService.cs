using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using static Drarelix.Viper.Model.Unit;

namespace  Drarelix.Viper.Services.Api;
/// <summary>
/// Service for generating code from compound units.
/// </summary>
public interface ICodeGenerationService
{
    /// <summary>
    /// Generates code asynchronously.
    /// </summary>
    /// <param name="project">The project. All units that the unit uses must be in this project.</param>
    /// <param name="hardware">
    /// The hardware, will determine the data types that native units can accept and which conversions 
    /// that are performed in generated code (the data types of two connected pins must be the same).
    /// </param>
    /// <param name="cancellationToken">Allows for cancellation of the operation.</param>
    /// <param name="unit">The unit to generate code for.</param>
    /// <param name="outputFileName">The name of the output files to generate.</param>
    /// <param name="outputDirectory">The output directory, take from configuration if <c>null</c>.</param>
    /// <param name="onMessage">Called when there's an error or warning message.</param>
    /// <returns>
    /// An awaitable <see cref="Task" /> with a <see cref="CodeGenerationResult" /> as its result.
    /// </returns>
    Task<CodeGenerationResult> GenerateCodeAsync(
        Project project,
        Hardware hardware,
        Compound unit,
        CodeGenerationConfig config,
        string outputFileName,
        FileSystemPath? outputDirectory,
        MessageDelegate onMessage,
        CancellationToken cancellationToken );

    /// <summary>
    /// Writes files already produced by code generation; the output directory is required here,
    /// unlike in GenerateCodeAsync, where null means the configured location. The result lists the
    /// paths actually written, which callers should use rather than rebuilding names from
    /// outputFileName.
    /// </summary>
    Task<IImmutableList<FileSystemPath>> SaveCodeFilesAsync(
            FileSystemPath outputDirectory,
            string outputFileName,
            IEnumerable<CodeFile> codeFiles );
}
