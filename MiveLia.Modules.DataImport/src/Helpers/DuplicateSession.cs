using Prism.Mvvm;

namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// A session that shares its name or its id with another; IsIncluded keeps it in the import.
/// </summary>
public class DuplicateSession(string sessionDirectoryPath, string sessionName, string sessionId) : BindableBase
{
    private bool _isIncluded;

    public string SessionDirectoryPath { get; } = sessionDirectoryPath;

    public string SessionName { get; } = sessionName;

    public string SessionId { get; } = sessionId;

    public bool IsIncluded
    {
        get => _isIncluded;
        set => SetProperty(ref _isIncluded, value);
    }
}
