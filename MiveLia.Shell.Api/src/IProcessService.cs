namespace MiveLia.Shell.Api.Services;

/// <summary>
/// Abstracts a service coordinating application process operations.
/// </summary>
public interface IProcessService
{
    /// <summary>
    /// Raised when application takes arguments from another process.
    /// </summary>
    event System.Action<string> ProcessArguments;
}
