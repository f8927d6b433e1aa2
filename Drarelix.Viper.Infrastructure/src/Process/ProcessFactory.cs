/*
 * Starts external processes behind IProcess and turns their end into a ProcessExecutionResult.
 * Plain start infos are wrapped as given. Built-in shell commands run under /bin/bash off Windows,
 * and on Windows under a mintty terminal whose bash writes the command's exit code to a temp file.
 * Each wrapper forwards exit and output-line events and computes its result once, shared by the
 * Exited event and WaitForExitAsync.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Infrastructure.Api.Process;
using Brirotra;

namespace Drarelix.Viper.Infrastructure.Process
{
    /// <summary>
    /// Creates process wrappers; on Windows shell commands run through mintty and bash, so their exit code is
    /// recovered from a temp file rather than from the terminal process.
    /// </summary>
    public class ProcessFactory : IProcessFactory
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// Called for each Windows shell command rather than at construction.
        /// </summary>
        private readonly Func<FileSystemPath> _getCygwinBinPath;

        public ProcessFactory(IFileSystem fileSystem, Func<FileSystemPath> getCygwinBinPath)
        {
            _fileSystem = fileSystem;
            _getCygwinBinPath = getCygwinBinPath;
        }

        public IProcess CreateProcess(ProcessStartInfo startInfo)
        {
            return new ProcessWrapper(_fileSystem, startInfo);
        }

        public IProcess CreateBuiltInShellCommandProcess(FileSystemPath workingDirectory, string command, bool keepOpen)
        {
            // Off Windows there is no Cygwin terminal: /bin/bash runs the command itself, so its exit
            // code is the process's own and its output comes back through the data events.
            if (!OperatingSystem.IsWindows())
            {
                var bashStartInfo = new ProcessStartInfo("/bin/bash")
                {
                    UseShellExecute = false,
                    WorkingDirectory = workingDirectory.Path,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                // ArgumentList passes the command as one argument with no quoting needed, and a
                // null command runs an empty script.
                bashStartInfo.ArgumentList.Add("-c");
                bashStartInfo.ArgumentList.Add(command ?? string.Empty);
                return new ProcessWrapper(_fileSystem, bashStartInfo);
            }

            var cygwinBinPath = _getCygwinBinPath();

            var minttyPath = cygwinBinPath.CombineWith("mintty.exe");

            // mintty's -h switch: "always" keeps the window open after bash ends, "error" only
            // when it ends with an error.
            var errorSwitch = keepOpen ? "always" : "error";

            // GetTempFileName creates an empty file at once, so the file exists when the result is
            // read even if nothing was written to it.
            var exitCodeFilePath = new FileSystemPath(Path.GetTempFileName());

            var arguments = $"--dir '{workingDirectory.Path}' -h {errorSwitch} -e '{cygwinBinPath.Path}/bash' --login";

            // With no command, the login shell opens interactively and nothing is written to the
            // temp file.
            if (!string.IsNullOrWhiteSpace(command))
            {
                // File descriptor 4 copies the terminal's standard output, so the command's output
                // still shows in the window while $? is saved, echoed into the temp file and
                // returned as bash's exit code.
                arguments += $" -c '({command} >&4; e=$?; echo $e > \"{exitCodeFilePath.Path}\"; exit $e) 4>&1'";
            }

            return new ProcessWrapper(_fileSystem,
                new ProcessStartInfo
                {
                    FileName = minttyPath.Path,
                    Arguments = arguments,
                    UseShellExecute = false,
                    WorkingDirectory = workingDirectory.Path,
                    ErrorDialog = false,
                }, exitCodeFilePath);
        }

        private class ProcessWrapper : IProcess
        {
            private readonly IFileSystem _fileSystem;
            /// <summary>
            /// Set only for mintty commands; when present, an integer on its first line replaces
            /// the process's exit code.
            /// </summary>
            private readonly FileSystemPath? _exitCodeFilePath;
            private readonly System.Diagnostics.Process _process;

            /// <summary>
            /// Guards Kill, since HasExited throws for a process that was never started.
            /// </summary>
            private bool _wasStarted;

            /// <summary>
            /// Lazy, so the result, including any temp-file polling, is computed once however often
            /// Exited and WaitForExitAsync ask for it.
            /// </summary>
            private readonly Lazy<Task<ProcessExecutionResult>> _executionResult;
            private DateTime _startTime;

            public ProcessWrapper(IFileSystem fileSystem, ProcessStartInfo startInfo, FileSystemPath? exitCodeFilePath = null)
            {
                _fileSystem = fileSystem;
                _exitCodeFilePath = exitCodeFilePath;
                _executionResult = new Lazy<Task<ProcessExecutionResult>>(GetExecutionResultAsync);
                _process = new System.Diagnostics.Process
                {
                    StartInfo = startInfo,
                };

                _process.EnableRaisingEvents = true;

                // Blocks the event's thread until the result is ready, which can include up to ten
                // seconds of polling.
                _process.Exited += (_, _) => Exited?.Invoke(_executionResult.Value.Result);

                if (startInfo.RedirectStandardOutput)
                {
                    _process.OutputDataReceived += (_, args) =>
                    {
                        // A null line marks the end of the stream and is not forwarded.
                        if (args.Data != null)
                        {
                            OutputDataReceived?.Invoke(args.Data);
                        }
                    };
                }

                if (startInfo.RedirectStandardError)
                {
                    _process.ErrorDataReceived += (_, args) =>
                    {
                        if (args.Data != null)
                        {
                            ErrorDataReceived?.Invoke(args.Data);
                        }
                    };
                }
            }

            public int Id => _process.Id;

            public void Start()
            {
                _process.Start();
                _wasStarted = true;
                _startTime = DateTime.Now;

                if (_process.StartInfo.RedirectStandardOutput)
                {
                    // Line events fire only after asynchronous reading begins, which is allowed
                    // only once the process has started.
                    _process.BeginOutputReadLine();
                }

                if (_process.StartInfo.RedirectStandardError)
                {
                    _process.BeginErrorReadLine();
                }
            }

            public void Kill()
            {
                if (_wasStarted && !_process.HasExited)
                {
                    // Kill(true) ends the whole process tree, so mintty's bash and the command go
                    // too.
                    _process.Kill(true);
                }
            }

            public async Task WriteToStandardInputAsync(string data)
            {
                // The start info must redirect standard input; disposing the writer closes the
                // child's input, so the child sees end of input after this call.
                await using var writer = _process.StandardInput;
                await writer.WriteAsync(data);
            }

            public async Task<ProcessExecutionResult> WaitForExitAsync(CancellationToken cancellationToken)
            {
                try
                {
                    await _process.WaitForExitAsync(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the process tree is killed before the exception is rethrown.
                    Kill();
                    throw;
                }

                return await _executionResult.Value;
            }

            public event Action<ProcessExecutionResult> Exited;
            public event Action<string> OutputDataReceived;
            public event Action<string> ErrorDataReceived;

            public void Dispose()
            {
                _process.Dispose();
            }

            private async Task<ProcessExecutionResult> GetExecutionResultAsync()
            {
                // Starts from the process's own code, which stays when no exit-code file is used
                // or a usable line is not read.
                var exitCode = _process.ExitCode;

                if (_exitCodeFilePath is { } exitCodeFilePath)
                {
                    var exitCodeFileAccessor = _fileSystem.AccessFile(exitCodeFilePath);

                    if (exitCodeFileAccessor.Exists)
                    {
                        string exitCodeFileLine = null;

                        // Waits a second before each of up to ten reads and stops at the first
                        // line; a file still empty after ten tries, as with no command, leaves the
                        // process exit code in place.
                        for (var c = 0; c < 10; c++)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1));

                            using var reader = new StreamReader(exitCodeFileAccessor.OpenForRead());
                            exitCodeFileLine = await reader.ReadLineAsync();

                            if (exitCodeFileLine != null)
                            {
                                break;
                            }
                        }

                        // The temp file is removed whether or not a code was read.
                        exitCodeFileAccessor.Delete();

                        // A line that is not an integer also keeps the process exit code.
                        if (exitCodeFileLine != null && int.TryParse(exitCodeFileLine, out var exitCodeFileExitCode))
                        {
                            exitCode = exitCodeFileExitCode;
                        }
                    }
                }

                // Off Windows the system forgets a process's start and processor times once it has
                // been reaped, so the time noted at Start stands in and the processor times are zero.
                var isWindows = OperatingSystem.IsWindows();
                return new ProcessExecutionResult(
                    _process.Id,
                    exitCode,
                    isWindows ? _process.StartTime : _startTime,
                    _process.ExitTime,
                    isWindows ? _process.PrivilegedProcessorTime : TimeSpan.Zero,
                    isWindows ? _process.UserProcessorTime : TimeSpan.Zero);
            }
        }
    }
}
