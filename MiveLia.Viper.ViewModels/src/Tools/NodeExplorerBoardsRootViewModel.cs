/*
 * Keeps a reactive list of board view models in step with each board id list the observable emits,
 * creating view models through the given factory.
 */
using System;
using System.Collections.Immutable;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Model.HardwareDevices.Boards;
namespace MiveLia.Viper.ViewModels.Tools
{
	public class NodeExplorerBoardsRootViewModel : NodeExplorerRootViewModel
	{
		public IReactiveList<NodeExplorerBoardViewModel> Boards { get; }

		public NodeExplorerBoardsRootViewModel(IObservable<IImmutableList<BoardId>> boardIds, Func<BoardId, NodeExplorerBoardViewModel> createNodeExplorerBoardViewModel)
		{
			// The lambda pairs an existing view model with an id by comparing its BoardId.
			Boards = BindListAsViewModels(boardIds, createNodeExplorerBoardViewModel, (vm, boardId) => vm.BoardId == boardId);
		}
	}
}
