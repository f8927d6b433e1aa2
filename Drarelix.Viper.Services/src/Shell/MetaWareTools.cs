/*
 * Runs a model converter found under an installation directory on an .h5 model file, then reads
 * the C sources it writes back as CodeFile lists. The converter lives at bin/mw_convert, with .exe
 * on Windows. Output for model dir/net.h5 goes to dir/SynopsysMetaWare/mw_net/target, and an
 * existing folder there is reused unless ReGenerateData is set. All reads go through
 * ReadCodeFiles, which keeps only .c and .h files.
 */
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using System.Collections.Immutable;
using System.Diagnostics;

namespace Drarelix.Viper.Services.Shell;

/// <summary>
/// Runs the MetaWare (Synopsys embARC MLI) model converter of the machine. Its output goes beside
/// the model, to SynopsysMetaWare/mw_&lt;model&gt;/target, where the Metaware unit reads it. A
/// converter this machine lacks fails to start, as any missing tool does.
/// </summary>
public class MetaWareTools : IMetaWareTools
{
    private readonly FileSystemPath _installationDirectory;

    public MetaWareTools(FileSystemPath installationDirectory)
    {
        _installationDirectory = installationDirectory;
    }

    private string ConverterPath => _installationDirectory.CombineWith("bin").CombineWith(OperatingSystem.IsWindows() ? "mw_convert.exe" : "mw_convert").Path;

    /// <summary>
    /// Checks only that the converter file exists, not that it runs.
    /// </summary>
    public bool CheckMetaWareInstallation() => File.Exists(ConverterPath);

    public IImmutableList<CodeFile> MetaWareGetCachedModel(string h5File, MetaWareOptions options) =>
        ReadCodeFiles(Path.Combine(Path.GetDirectoryName(h5File)!, "SynopsysMetaWare", "mw_" + Path.GetFileNameWithoutExtension(h5File), "target"));

    public IImmutableList<CodeFile> MetaWareConvertModel(string h5File, MetaWareOptions options, MetaWareProcessEventHandlers handlers)
    {
        // An existing target folder is returned as it stands, whatever it holds.
        if (!options.ReGenerateData && Directory.Exists(TargetDirectory(h5File)))
        {
            return MetaWareGetCachedModel(h5File, options);
        }

        var startInfo = new ProcessStartInfo(ConverterPath)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = Path.GetDirectoryName(h5File)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // ArgumentList passes each entry as one argument, so paths with spaces need no quoting.
        foreach (var argument in new[] { h5File, "--shape", options.Shape, "--clusters", options.Clusters.ToString(), "--samples", options.SampleCount.ToString(),
                     "--batch", options.BatchSize.ToString(), "--vbuf", options.VBufferSize.ToString(), "--output", TargetDirectory(h5File) })
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        // Handlers are attached before Start. EnableRaisingEvents is what lets Exited fire.
        foreach (var handler in handlers.OutputDataReceived) process.OutputDataReceived += handler;
        foreach (var handler in handlers.ErrorDataReceived) process.ErrorDataReceived += handler;
        foreach (var handler in handlers.Exited) process.Exited += handler;
        process.Start();
        // Reading both redirected streams asynchronously lets the output and error handlers
        // receive lines while WaitForExit blocks the calling thread.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        process.WaitForExit();
        // On a nonzero exit code, whatever the converter left in the target folder stays there,
        // and no files are returned.
        if (process.ExitCode != 0)
        {
            throw new Exception($"MetaWare conversion failed (exit code {process.ExitCode}).");
        }
        return MetaWareGetCachedModel(h5File, options);
    }

    /// <summary>The MLI wrapper sources of the installation, which the generated code calls.</summary>
    public IImmutableList<CodeFile> GetMetaWareWrapperCodeFiles() =>
        ReadCodeFiles(_installationDirectory.CombineWith("wrapper").Path);

    private static string TargetDirectory(string h5File) =>
        Path.Combine(Path.GetDirectoryName(h5File)!, "SynopsysMetaWare", "mw_" + Path.GetFileNameWithoutExtension(h5File), "target");

    /// <summary>
    /// Reads only the top level of the folder and throws if it does not exist. Files are sorted by
    /// path so the list comes back in the same order each time; a .c file becomes a CFile, and
    /// everything else kept becomes an HFile.
    /// </summary>
    private static IImmutableList<CodeFile> ReadCodeFiles(string directory) =>
        Directory.EnumerateFiles(directory)
            .Where(f => f.EndsWith(".c") || f.EndsWith(".h"))
            .Order()
            .Select(f => f.EndsWith(".c")
                ? (CodeFile)new CodeFile.CFile(File.ReadAllText(f), Path.GetFileName(f))
                : new CodeFile.HFile(File.ReadAllText(f), Path.GetFileName(f)))
            .ToImmutableList();
}
