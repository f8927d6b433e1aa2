using System.Collections.ObjectModel;

namespace MiveLia.Shell.Api.Menu;

/// <summary>
/// Items (menu items, separators, controls) that a document adds to the shell's menu, tool bar or
/// status bar while it is active.
/// </summary>
public class MenuManager
{
    public ObservableCollection<object> Items { get; } = new();
}
