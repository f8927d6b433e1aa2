/*
 * Describes an asynchronously disposable session that has a temp folder and separate initialize,
 * start and stop steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiveLia.Modules.ViperProject.Timeline;

internal interface ISession : IAsyncDisposable
{
    string TempFolderPath { get; }

    Task InitializeAsync();
    Task StartAsync(CancellationToken cancellationToken);
    Task StopAsync();
}
