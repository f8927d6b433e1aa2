/*
 * Runs a local server executable as a hidden child process and forwards each line of its standard
 * output and error to the output window, with error lines shown as warnings. Interop instances
 * built from the given units are handled by an InteropInstanceManager that shares the session's
 * temp folder. Callers are expected to call InitializeAsync, then StartAsync, which launches the
 * process before starting the interop instances. StopAsync stops only the interop instances, and
 * DisposeAsync disposes them before killing the process.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure;
using Drarelix.Viper.Infrastructure.Api.Process;
using Drarelix.Viper.Model;
using static Drarelix.Viper.Model.Project;
using Drarelix.Viper.Services.Shell.Interop;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiveLia.Modules.ViperProject.Timeline;


internal class LocalSession : ISession, IAsyncDisposable
{
    private readonly IOutputWindowService _outputWindowService;
    private readonly IProcess _process;
    private readonly InteropInstanceManager _interopInstanceManager;

    public LocalSession(ITimelineViewModel timeline, IEnumerable<UnitInterop> unitInterops, string tempFolderPath, FileSystemPath localServerFilePath, IOutputWindowService outputWindowService, IProcessFactory processFactory)
    {
        _outputWindowService = outputWindowService;
        // The process runs in the system temp directory rather than in tempFolderPath, and its
        // standard input is not redirected.
        _process = processFactory.CreateProcess(new System.Diagnostics.ProcessStartInfo
        {
            FileName = localServerFilePath.Path,
            Arguments = string.Empty,
            UseShellExecute = false,
            CreateNoWindow = true,
            ErrorDialog = false,
            WorkingDirectory = System.IO.Path.GetTempPath(),
            RedirectStandardInput = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });

        _process.ErrorDataReceived += (data) =>
        {
            outputWindowService.WriteLine(data, OutputTextDecorationType.Warning);
        };

        _process.OutputDataReceived += (data) =>
        {
            outputWindowService.WriteLine(data, OutputTextDecorationType.None);
        };

        this.TempFolderPath = tempFolderPath;
        this._interopInstanceManager = new InteropInstanceManager(unitInterops, tempFolderPath, timeline);
    }

    public string TempFolderPath { get; }

    /// <summary>
    /// Subscriptions pass straight through to the process's Exited event, so removing a handler
    /// needs the same delegate that was added.
    /// </summary>
    public event Action<ProcessExecutionResult>? ProcessExited
    {
        add => _process.Exited += value;
        remove => _process.Exited -= value;
    }

    public async Task InitializeAsync()
    {
        await _interopInstanceManager.InitializeAsync();
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        _outputWindowService.WriteLine("Starting process...", OutputTextDecorationType.None);

        _process.Start();

        _outputWindowService.WriteLine($"Process started with pid {_process.Id} at {DateTime.Now}", OutputTextDecorationType.None);

        // Interop instances start only after a fixed two-second wait; cancelling during the wait
        // throws and leaves the process running without interop.
        await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
        await _interopInstanceManager.StartAsync(cancellationToken);
    }

    /// <summary>
    /// The server process keeps running after this call and is ended only by DisposeAsync.
    /// </summary>
    public async Task StopAsync()
    {
        await _interopInstanceManager.StopAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await _interopInstanceManager.DisposeAsync();
        _process.Kill();
    }
}
