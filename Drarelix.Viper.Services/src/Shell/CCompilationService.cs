/*
 * Writes generated C source to a uniquely named file in the output directory, runs gcc on it with
 * the flags of the code packages, and returns the path of the executable. Standard error lines are
 * both forwarded and collected, so a failing build can throw with them. Running a compiled server
 * goes through a PreprocessingSession, which is created first and then initialized, started and
 * awaited in that order.
 */
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Infrastructure.Api.Process;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.Interop;
using Drarelix.Viper.Services.Shell.Interop;
using System.Diagnostics;

namespace Drarelix.Viper.Services.Shell;

/// <summary>
/// Compiles generated C code with the machine's C compiler (gcc; on Windows the one of Cygwin)
/// and runs the compiled servers.
/// </summary>
public class CCompilationService : ICCompilationService
{
    /// <summary>The platform of a code package whose flags gcc is given.</summary>
    private const string Platform = "x86";

    private readonly IFileSystem _fileSystem;
    private readonly IProcessFactory _processFactory;
    private readonly Func<FileSystemPath> _getCygwinBinPath;
    private readonly FileSystemPath _compilationOutputDirectory;

    public CCompilationService(IFileSystem fileSystem, IProcessFactory processFactory, Func<FileSystemPath> getCygwinBinPath, FileSystemPath compilationOutputDirectory)
    {
        _fileSystem = fileSystem;
        _processFactory = processFactory;
        _getCygwinBinPath = getCygwinBinPath;
        _compilationOutputDirectory = compilationOutputDirectory;
    }

    /// <summary>
    /// Writes the code to the output directory and builds it into an executable beside it. The
    /// compiler's error lines are passed to <paramref name="onMessage"/>; a failed build throws
    /// with them as its message.
    /// </summary>
    public async Task<FileSystemPath> CompileCCodeAsync(string code, IEnumerable<CodePackage> codePackages, CancellationToken cancellationToken, MessageDelegate? onMessage = null)
    {
        _fileSystem.EnsureDirectoryExists(_compilationOutputDirectory);
        // The GUID in "N" format is 32 hex digits without hyphens, so concurrent builds do not
        // collide on source or binary names.
        var name = "server_" + Guid.NewGuid().ToString("N");
        var sourcePath = _compilationOutputDirectory.CombineWith(name + ".c");
        var binaryPath = _compilationOutputDirectory.CombineWith(OperatingSystem.IsWindows() ? name + ".exe" : name);
        await using (var writer = new StreamWriter(_fileSystem.AccessFile(sourcePath).OpenForWrite(true)))
        {
            await writer.WriteAsync(code);
        }

        // The Cygwin bin folder is looked up on each compile; on other systems gcc is found on the
        // PATH.
        var startInfo = new ProcessStartInfo(OperatingSystem.IsWindows() ? _getCygwinBinPath().CombineWith("gcc.exe").Path : "gcc")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = _compilationOutputDirectory.Path,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // ArgumentList passes each argument as it is, so paths with spaces need no quoting.
        foreach (var argument in new[] { "-std=gnu99", "-O2", sourcePath.Path, "-o", binaryPath.Path })
        {
            startInfo.ArgumentList.Add(argument);
        }
        // Only packages with an x86 entry contribute: GetValueOrDefault gives null for the others
        // and OfType drops it. Includes come first as -I, then compiler and linker options, then
        // libraries as -l.
        foreach (var platform in codePackages.Select(p => p.Platforms.GetValueOrDefault(Platform)).OfType<CodePackagePlatform>())
        {
            foreach (var argument in platform.Includes.Select(i => "-I" + i).Concat(platform.CompilerOptions).Concat(platform.LinkerOptions).Concat(platform.Libraries.Select(l => "-l" + l)))
            {
                startInfo.ArgumentList.Add(argument);
            }
        }
        // The math library comes last, after the source and the package libraries, because the
        // linker resolves a library only against objects named before it.
        startInfo.ArgumentList.Add("-lm");

        var errors = new List<string>();
        using var process = _processFactory.CreateProcess(startInfo);
        process.OutputDataReceived += line => onMessage?.Invoke(line, false);
        // Null lines are ignored. Other lines are added under the lock because the handler can run
        // on another thread while the list is read below.
        process.ErrorDataReceived += line =>
        {
            if (line is null) return;
            lock (errors) errors.Add(line);
            onMessage?.Invoke(line, true);
        };
        process.Start();
        var result = await process.WaitForExitAsync(cancellationToken);
        // Any nonzero exit code fails the build, even when no error lines were captured.
        if (result.ExitCode != 0)
        {
            string message;
            lock (errors) message = string.Join("\n", errors);
            throw new Exception($"C compilation failed (exit code {result.ExitCode}):\n" + message);
        }
        return binaryPath;
    }

    public IPreprocessingSession CreateRunCCodeAsyncTask(GraphExecutionContext executionContext, FileSystemPath serverPath, MessageDelegate outputWindowWriteLine) =>
        new PreprocessingSession(_processFactory, executionContext, serverPath, outputWindowWriteLine);

    public async Task<IPreprocessingSession> RunCCodeAsync(IPreprocessingSession session, CancellationToken token)
    {
        await session.InitializeAsync();
        await session.StartAsync(token);
        await session.WaitForExitAsync(token);
        return session;
    }

    public void DeleteBinary(FileSystemPath path) => _fileSystem.AccessFile(path).Delete();
}
