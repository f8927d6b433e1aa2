namespace Brirotra.Storage.Cli.Exceptions;

/// <summary>
/// Thrown by a command that has already written its error: CommandBase returns exit code 1 for it
/// without writing the message again.
/// </summary>
public class CommandFailedException : Exception
{
    public CommandFailedException(string message) : base(message)
    {
    }
}
