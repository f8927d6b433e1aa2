/*
 * Wraps the board service for the effect context. One call lists the available boards and maps
 * them to a completion message; the other resets a single board asynchronously.
 */
namespace Drarelix.Viper.Core.Effects;

using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using System.Collections.Immutable;
using System.Threading.Tasks;

public static class BoardEffects
{
    public static void GetAvailableBoards(EffectContext<IBoardService, Message> context)
    {
        // ToImmutableArray copies the returned boards, so the message holds a fixed snapshot.
        context.Execute(
            service => service.GetAvailableBoards(),
            null,
            boards => new Message.OnGetAvailableBoardsCompleted(boards.ToImmutableArray()));
    }

    public static Task ResetBoard(EffectContext<IBoardService, Message> context, BoardId boardId)
    {
        // Only the service call is given, with a two-second span, so no success or failure message
        // is built for a reset.
        return context.ExecuteAsync(
            service => service.ResetBoardAsync(boardId, TimeSpan.FromSeconds(2)));
    }
}
