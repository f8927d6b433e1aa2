/*
 * Runs a compiled server executable as a child process in a fresh temp folder, forwarding its
 * standard output and error lines to the output window. It drives an InteropInstanceManager with
 * no timeline. Callers go through InitializeAsync and StartAsync, then either WaitForExitAsync or
 * StopAsync.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.Process;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.Interop;
using System.Diagnostics;

namespace Drarelix.Viper.Services.Shell.Interop;

/// <summary>
/// One run of a compiled server: the server process and the interop instances of its units,
/// without a timeline.
/// </summary>
internal sealed class PreprocessingSession : IPreprocessingSession
{
    private readonly IProcess _process;
    private readonly InteropInstanceManager _interopInstanceManager;

    public PreprocessingSession(IProcessFactory processFactory, GraphExecutionContext executionContext, FileSystemPath serverPath, MessageDelegate outputWindowWriteLine)
    {
        // A new uniquely named subfolder for each session; it is also the server's working
        // directory and the interops' temp folder.
        TempFolderPath = Directory.CreateTempSubdirectory("viper").FullName;
        _process = processFactory.CreateProcess(new ProcessStartInfo(serverPath.Path)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = TempFolderPath,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // The flag tells the output window whether the line came from standard error (true) or
        // standard output (false).
        _process.OutputDataReceived += line => outputWindowWriteLine(line, false);
        _process.ErrorDataReceived += line => outputWindowWriteLine(line, true);
        _interopInstanceManager = new InteropInstanceManager(executionContext.Interops, TempFolderPath, null);
    }

    public string TempFolderPath { get; }

    public Task InitializeAsync() => _interopInstanceManager.InitializeAsync();

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // The server is started first, because StartAsync connects the interop streams to it.
        _process.Start();
        await _interopInstanceManager.StartAsync(cancellationToken);
    }

    public async Task WaitForExitAsync(CancellationToken cancellationToken)
    {
        await _process.WaitForExitAsync(cancellationToken);
        // Interops stop writing only after the server has exited by itself.
        await _interopInstanceManager.StopAsync();
    }

    public async Task StopAsync()
    {
        // The server is killed before the interops are told to stop writing.
        _process.Kill();
        await _interopInstanceManager.StopAsync();
    }
}
