using System;
using QuaneniaSoftware.Shell;
using Brirotra;
using MiveLia.Shell.Api.Document;
using Prism.Ioc;
using System.Windows.Controls;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Arguments for the explorer context menu event; handlers add or change items on ContextMenu
/// before it is shown.
/// </summary>
public class MenuOpeningEventArgs : EventArgs
{
    /// <summary>
    /// Gets the selected shell objects.
    /// </summary>
    public IShellObject[] ShellObjects { get; }

    /// <summary>
    /// Gets the context menu that is opening.
    /// </summary>
    public ContextMenu ContextMenu { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuOpeningEventArgs"/> class.
    /// </summary>
    /// <param name="shellObjects">Selected shell objects.</param>
    /// <param name="contextMenu">Contextmenu that is opening.</param>
    public MenuOpeningEventArgs(IShellObject[] shellObjects, ContextMenu contextMenu)
    {
        // Both arrive unchecked, so handlers must not assume a non-null array or menu; the array
        // is stored as given, so any edit to it is seen by other handlers.
        ShellObjects = shellObjects;
        ContextMenu = contextMenu;
    }
}
