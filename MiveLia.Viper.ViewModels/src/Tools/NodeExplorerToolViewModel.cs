/*
 * Tool window view model that hands its id and dispatch callback to ToolViewModel and exposes two
 * caller-supplied explorer roots. One root is for boards and one is for the units library, which
 * is stored as UnitsRoot.
 */
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System;

namespace MiveLia.Viper.ViewModels.Tools
{
    public class NodeExplorerToolViewModel : ToolViewModel
    {
        public NodeExplorerToolViewModel(
            ToolId id,
            Action<Message> dispatch,
            NodeExplorerBoardsRootViewModel boardsRoot,
            NodeExplorerUnitsLibraryRootViewModel libraryRoot)
            : base(id, dispatch)
        {
            this.BoardsRoot = boardsRoot;
            this.UnitsRoot = libraryRoot;
        }

        public NodeExplorerBoardsRootViewModel BoardsRoot { get; }
        public NodeExplorerUnitsLibraryRootViewModel UnitsRoot { get; }
    }
}
