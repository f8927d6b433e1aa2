namespace Brirotra.Storage.Cli.Core;

/// <summary>
/// Implementation of IConsole that uses System.Console.
/// </summary>
/// <remarks>
/// Encapsulates System.Console calls, enabling test implementations.
/// </remarks>
public class SystemConsole : IConsole
{
    public void Write(string text)
    {
        Console.Write(text);
    }

    public void WriteLine(string text)
    {
        Console.WriteLine(text);
    }

    public void WriteLine()
    {
        Console.WriteLine();
    }

    /// <summary>
    /// Writes error text with red color.
    /// </summary>
    public void WriteError(string text)
    {
        // The colour is captured before the change and restored in finally, so an exception while
        // writing cannot leave the terminal red.
        ConsoleColor original = Console.ForegroundColor;
        try
        {
            Console.ForegroundColor = ConsoleColor.Red;
            // Errors go to standard error, unlike warnings and successes, so they stay visible
            // when standard output is redirected.
            Console.Error.WriteLine(text);
        }
        finally
        {
            Console.ForegroundColor = original;
        }
    }

    /// <summary>
    /// Writes warning text with yellow color.
    /// </summary>
    public void WriteWarning(string text)
    {
        ConsoleColor original = Console.ForegroundColor;
        try
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(text);
        }
        finally
        {
            Console.ForegroundColor = original;
        }
    }

    /// <summary>
    /// Writes success text with green color.
    /// </summary>
    public void WriteSuccess(string text)
    {
        ConsoleColor original = Console.ForegroundColor;
        try
        {
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(text);
        }
        finally
        {
            Console.ForegroundColor = original;
        }
    }

    public string? ReadLine()
    {
        return Console.ReadLine();
    }

    /// <summary>
    /// Interactive only when neither stream is redirected; piping either input or output turns
    /// interactive behaviour off.
    /// </summary>
    public bool IsInteractive => !Console.IsInputRedirected && !Console.IsOutputRedirected;

    /// <summary>
    /// Gets console window width with safe fallback.
    /// </summary>
    public int WindowWidth
    {
        get
        {
            try
            {
                // Console.WindowWidth can throw when there is no attached terminal, for example
                // with redirected output.
                return Console.WindowWidth;
            }
            catch
            {
                return 80; // Safe fallback
            }
        }
    }

    /// <summary>
    /// Gets console window height with safe fallback.
    /// </summary>
    public int WindowHeight
    {
        get
        {
            try
            {
                // Same as width: reading the window height can throw without a real console, so a
                // fixed size is used instead.
                return Console.WindowHeight;
            }
            catch
            {
                return 24; // Safe fallback
            }
        }
    }
}
