using System.Collections.ObjectModel;

namespace MiveLia.Shell.Api.Menu;

/// <summary>
/// Items (menu items, separators, controls) that a document adds to the shell's menu, tool bar or
/// status bar while it is active. The shell's main menu is one too (a singleton in the container):
/// each module adds its menu views to it when it initialises.
/// </summary>
public class MenuManager
{
    public ObservableCollection<object> Items { get; } = new();
}
