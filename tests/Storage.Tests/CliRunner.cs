using Brirotra.Storage.Cli.Core;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Storage.Tests;

/// <summary>
/// Runs the storage CLI's own entry point (Program.Main) with arguments, in a temporary folder,
/// and captures what it writes.
/// </summary>
public abstract class CliRunner : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("storage-tests").FullName;

    protected string File(string name) => Path.Combine(Dir, name);

    protected static Task<(int Code, string Output)> Run(params string[] args)
    {
        var output = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            // The entry point of an async Main is its synchronous wrapper, which returns the exit code.
            var main = typeof(CommandRegistry).Assembly.EntryPoint!;
            int code = (int)main.Invoke(null, [args])!;
            return Task.FromResult((code, output.ToString()));
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    /// <summary>Runs the interactive shell on the file with the given lines as piped input.</summary>
    protected static Task<(int Code, string Output)> Shell(string file, params string[] lines)
    {
        TextReader stdin = Console.In;
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        try
        {
            return Run(file);
        }
        finally
        {
            Console.SetIn(stdin);
        }
    }

    public void Dispose() => Directory.Delete(Dir, recursive: true);
}
