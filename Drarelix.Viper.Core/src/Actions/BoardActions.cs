/*
 * Extension methods on ActionContext<State, Command> that queue board commands and merge a freshly
 * loaded board list into state. Refresh and reset only attach a command to the context. The
 * completion handler compares board ids as sets and returns the context untouched when they match;
 * otherwise it rebuilds the board collection and relinks all projects.
 */
using System.Collections.Immutable;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;

namespace Drarelix.Viper.Core.Actions;

public static class BoardActions {
    public static ActionContext<State, Command> RefreshBoards(this ActionContext<State, Command> context)
    {
        return context.WithCommand(new Command.GetAvailableBoards());
    }
    
    public static ActionContext<State, Command> ResetBoard(this ActionContext<State, Command> context, BoardId boardId)
    {
        return context.WithCommand(new Command.ResetBoard(boardId));
    }

    public static ActionContext<State, Command> OnGetAvailableBoardsCompleted(this ActionContext<State, Command> context,
        IImmutableList<Board> boards)
    {
        var state = context.State;
        // Only ids are compared, so a board whose id is unchanged but whose other data differs is
        // not written back.
        if (new HashSet<BoardId>(state.Hardware.Boards.Ids).SetEquals(boards.Select(b => b.Id)))
        {
            return context; //no change to boards

        }
        state = state with
        {
            Hardware = state.Hardware with
            {
                Boards = state.Hardware.Boards.Clear() //<-- sets to empty EntityCollection<BoardId, Board>
                    .AddRange(boards.Select(b => (b.Id, b))) //<-- adds the new (updated) boards
            }
        };
        // Project linking runs only after the board set has actually changed.
        return context.WithState(state).LinkAllProjects();
    }
}
