/*
 * Builds processes either from a ProcessStartInfo or from a shell command run in a working
 * directory.
 */
using System.Diagnostics;
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Api.Process;

public interface IProcessFactory
{
  IProcess CreateProcess(ProcessStartInfo startInfo);

  IProcess CreateBuiltInShellCommandProcess(FileSystemPath workingDirectory, string command, bool keepOpen);
}
