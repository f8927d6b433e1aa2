/*
 * Prints the CLI version, followed by the runtime, operating system and process bitness, all read
 * at call time.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brirotra.Storage.Cli.Core;

namespace Brirotra.Storage.Cli.Commands.System;

/// <summary>
/// Shows version information for the Brirotra Storage CLI application.
/// </summary>
public class VersionCommand : CommandBase
{
    public override string Name => "version";
    public override string Description => "Show version information";
    public override string[] Aliases => new[] { "--version", "-v" };
    public override bool RequiresStorage => false;

    protected override Task ExecuteCoreAsync(CommandContext context, CancellationToken cancellationToken)
    {
        // GetExecutingAssembly returns the assembly containing this class, so the version shown is
        // that of the assembly holding the commands.
        var assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version;
        var versionString = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

        context.Console.WriteLine("Brirotra Storage CLI");
        // Prefers the informational version, falls back to the assembly version, and prints
        // "1.0.0" only if both are null.
        context.Console.WriteLine($"Version: {versionString ?? version?.ToString() ?? "1.0.0"}");
        context.Console.WriteLine();
        
        // Display runtime information
        var runtimeVersion = Environment.Version;
        context.Console.WriteLine($".NET Runtime: {runtimeVersion}");
        context.Console.WriteLine($"OS: {Environment.OSVersion}");
        
        // Chosen from process bitness alone, so any 64-bit process prints "x64".
        var architecture = Environment.Is64BitProcess ? "x64" : "x86";
        context.Console.WriteLine($"Architecture: {architecture}");

        return Task.CompletedTask;
    }
}
