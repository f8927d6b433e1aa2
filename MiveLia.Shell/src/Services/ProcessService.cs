using MiveLia.Shell.Api.Services;

namespace MiveLia.Shell.Services;

/// <summary>
/// Hands the program's arguments to the modules.
/// </summary>
internal class ProcessService : IProcessService
{
    public event Action<string> ProcessArguments;

    public void RaiseProcessArguments(string args) => ProcessArguments?.Invoke(args);
}
