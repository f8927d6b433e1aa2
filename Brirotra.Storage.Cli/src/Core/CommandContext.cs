using System.Collections.Generic;

namespace Brirotra.Storage.Cli.Core;

/// <summary>
/// Holds the runtime state for the CLI session.
/// </summary>
public class CommandContext
{
    /// <summary>
    /// The currently open storage, or null if no storage is open.
    /// </summary>
    public IStorage? Storage { get; set; }
    
    /// <summary>
    /// The path to the currently open storage file.
    /// </summary>
    public string? OpenFilePath { get; set; }

    /// <summary>
    /// Current navigation path within the storage hierarchy.
    /// </summary>
    public StoragePath CurrentPath { get; set; } = StoragePath.Root;

    /// <summary>
    /// Output writer for console output.
    /// </summary>
    public IConsole Console { get; set; } = new SystemConsole();

    /// <summary>
    /// Whether interactive mode is active.
    /// </summary>
    public bool IsInteractive { get; set; }

    /// <summary>
    /// Whether to enable colored output.
    /// </summary>
    public bool ColorEnabled { get; set; } = true;

    /// <summary>
    /// Output format preference.
    /// </summary>
    public OutputFormat Format { get; set; } = OutputFormat.Table;

    /// <summary>
    /// CLI configuration.
    /// </summary>
    public Configuration Config { get; set; } = Configuration.Default;

    /// <summary>
    /// Resolves a path argument, returning the current path if null/empty.
    /// </summary>
    public StoragePath ResolvePathArgument(string? pathArgument)
    {
        if (!string.IsNullOrEmpty(pathArgument))
            return ResolvePath(pathArgument!);

        return CurrentPath;
    }

    /// <summary>
    /// Resolves a path relative to the current path.
    /// </summary>
    public StoragePath ResolvePath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return CurrentPath;
        }

        // Relative paths are joined onto the current path; absolute paths start from root.
        var defaultBasePath = path.StartsWith('/') ? "/" : CurrentPath.ToString();
        var fullPath = path.StartsWith('/') ? path : defaultBasePath.TrimEnd('/') + '/' + path;

        // Split into parts and handle "." and ".."
        var parts = fullPath.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
        var resultParts = new List<string>();

        foreach (var part in parts)
        {
            if (part == ".")
                continue;
            else if (part == "..")
            {
                // ".." at root stays at root: "/../a" resolves to "/a".
                if (resultParts.Count > 0)
                    resultParts.RemoveAt(resultParts.Count - 1);
            }
            else
            {
                resultParts.Add(part);
            }
        }

        // Empty segments are dropped, so "//a//b/" resolves to "/a/b" and an empty result is "/".
        var resolved = resultParts.Count > 0 ? "/" + string.Join("/", resultParts) : "/";
        return new StoragePath(resolved);
    }

    /// <summary>
    /// Validates that storage is open, throwing if not.
    /// </summary>
    public void EnsureStorageOpen()
    {
        if (Storage == null)
        {
            throw new InvalidOperationException("No storage file is open. Use 'open <file>' first.");
        }
    }
}
