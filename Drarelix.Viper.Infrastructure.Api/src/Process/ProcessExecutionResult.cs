/*
 * Positional record summarizing a finished process: id, exit code, timing and processor usage.
 */
namespace Drarelix.Viper.Infrastructure.Api.Process;

public record ProcessExecutionResult(
  int ProcessId, int ExitCode, DateTime StartTime, DateTime ExitTime, TimeSpan PrivilegedProcessorTime, TimeSpan UserProcessorTime);
