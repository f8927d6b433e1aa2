namespace Brirotra.Storage.Cli.Core;

/// <summary>
/// Interface for console I/O operations.
/// Abstracts console output to support different output targets (console, string, file).
/// </summary>
public interface IConsole
{
    /// <summary>
    /// Writes text to the level of verbosity at which we are currently writing. Usually screen output during interactive use.
    /// </summary>
    /// <param name="text">Text to write</param>
    void Write(string text);

    /// <summary>
    /// Writes text followed by a new line
    /// </summary>
    /// <param name="text">Text to write</param>
    void WriteLine(string text);

    /// <summary>
    /// Writes an empty line
    /// </summary>
    void WriteLine();

    /// <summary>
    /// Writes an error message (typically to stderr or with error formatting)
    /// </summary>
    /// <param name="text">Error text to write</param>
    void WriteError(string text);

    /// <summary>
    /// Writes a warning message (typically to stderr or with warning formatting)
    /// </summary>
    /// <param name="text">Warning text to write</param>
    void WriteWarning(string text);

    /// <summary>
    /// Writes a success message (typically with success formatting)
    /// </summary>
    /// <param name="text">Success text to write</param>
    void WriteSuccess(string text);

    /// <summary>
    /// Reads a line from input (for interactive confirmation)
    /// </summary>
    /// <returns>Input line, or null if input is not available</returns>
    string? ReadLine();

    /// <summary>
    /// Whether this console supports interactive input (util. for confirmations)
    /// </summary>
    bool IsInteractive { get; }

    /// <summary>
    /// Console width in characters (if available), or -1 if unknown
    /// </summary>
    int WindowWidth { get; }

    /// <summary>
    /// Console height in lines (if available), or -1 if unknown
    /// </summary>
    int WindowHeight { get; }
}
