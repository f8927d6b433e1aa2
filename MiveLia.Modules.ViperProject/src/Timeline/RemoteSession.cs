/*
 * Runs a session by forwarding initialize, start, stop and dispose to a single
 * InteropInstanceManager. The manager is built in the constructor from the unit interops, the temp
 * folder and the timeline. Apart from the folder path, the session holds no state of its own, so
 * any required call order is whatever the manager requires.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Shell.Interop;
using MiveLia.Modules.Timeline.Api;

namespace MiveLia.Modules.ViperProject.Timeline;

internal class RemoteSession : ISession, IAsyncDisposable
{
    public RemoteSession(ITimelineViewModel timeline, IEnumerable<UnitInterop> unitInterops, string tempFolderPath)
    {
        TempFolderPath = tempFolderPath;
        // The same temp folder path is both exposed and handed to the manager, so callers and the
        // manager refer to one location.
        _interopInstanceManager = new InteropInstanceManager(unitInterops, tempFolderPath, timeline);
    }

    public string TempFolderPath { get; }

    public async Task InitializeAsync()
    {
        await _interopInstanceManager.InitializeAsync();
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await _interopInstanceManager.StartAsync(cancellationToken);
    }

    public async Task StopAsync()
    {
        await _interopInstanceManager.StopAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await _interopInstanceManager.DisposeAsync();
    }

    private readonly InteropInstanceManager _interopInstanceManager;
}
