/*
 * Turns each OnBoardsChanged event from the board service into a RefreshBoards message, ignoring
 * the event arguments, for as long as the subscription made in the constructor lives.
 */
using System;
using System.Reactive.Linq;
using Drarelix.Viper.Core;
using Drarelix.Viper.Services.Api.StreamingProtocol;

namespace MiveLia.Viper.App;

#nullable enable

public class BoardsController : IDisposable
{
    private readonly IDisposable _boardConnectionsChangesSubscription;

    public BoardsController(
        Action<Message> dispatch,
        IBoardService boardService)
    {
        // The handler is attached when the subscription below runs this function, not when the
        // observable is built.
        var boardsConnectionsChanges = Observable.Create<BoardsConnectionsChangedEventArgs>(observer =>
        {
            boardService.OnBoardsChanged += (_, args)
                => observer.OnNext(args);

            return () =>
            {
            };
        });

        _boardConnectionsChangesSubscription = boardsConnectionsChanges
            .Subscribe(_ =>
            {
                dispatch(new Message.RefreshBoards());
            });
    }

    public void Dispose()
    {
        _boardConnectionsChangesSubscription.Dispose();
    }
}
