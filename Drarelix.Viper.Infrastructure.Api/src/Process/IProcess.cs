/*
 * Disposable process handle: start or kill it, write to standard input, observe output and exit
 * through events, or await the exit result.
 */
namespace Drarelix.Viper.Infrastructure.Api.Process;

public interface IProcess : IDisposable
{
  int Id { get; }

  void Start();

  void Kill();

  Task WriteToStandardInputAsync(string data);

  Task<ProcessExecutionResult> WaitForExitAsync(CancellationToken cancellationToken = default);

  event Action<ProcessExecutionResult>? Exited;

  event Action<string>? OutputDataReceived;

  event Action<string>? ErrorDataReceived;
}
