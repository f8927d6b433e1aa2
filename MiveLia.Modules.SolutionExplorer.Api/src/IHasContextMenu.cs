/*
 * Lets an item adjust a WPF ContextMenu handed to it.
 */
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Api;

public interface IHasContextMenu
{
    void OnContextMenu(ContextMenu menu);
}
