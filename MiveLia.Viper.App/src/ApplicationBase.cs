/*
 * Builds the application's message loop. The program is created from the supplied initial action
 * context, Reducer.SafeUpdate and the scheduler, and it exposes state, message and command
 * streams. Every collaborator built here gets DispatchMessage as its way back into that loop. The
 * command handler consumes the command stream with the services, the two controllers turn board
 * and project changes into messages, and the view model factory and user interface read the state
 * stream. DispatchMessageAsync turns one request message and its later response message into an
 * awaitable task.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GalnoZo.Embryo.App;
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.App;

#nullable enable

public abstract class ApplicationBase : IDisposable
{
    private readonly IApplicationServices _services;
    private readonly IProgram<State, Message, Command> _program;
    private readonly CommandHandler _commandHandler;
    private readonly ValidationController _validationController;
    private readonly BoardsController _boardsController;

    /// <summary>
    /// Construction order matters: the program must exist before anything reads its Commands,
    /// Messages or States streams, and the view model factory must exist before the user interface
    /// that receives it.
    /// </summary>
    protected ApplicationBase(
        Func<ActionContext<State, Command>> init,
        IApplicationServices services,
        IReactiveViewModelHost viewModelHost,
        IReactiveWindowFactory windowFactory,
        IScheduler scheduler)
    {
        _services = services;

        _program = Program.Create<State, Message, Command>(
            init: init,
            update: Reducer.SafeUpdate,
            scheduler: scheduler);

        _commandHandler = new CommandHandler(
            commands: _program.Commands,
            dispatch: DispatchMessage,
            boardService: _services.BoardService,
            cCompilationService: _services.CCompilationService,
            clipboardSerializationService: _services.ClipboardSerializationService,
            codeGenerationService: _services.CodeGenerationService,
            imageSessionService: _services.ImageSessionService,
            projectService: _services.ProjectService,
            remoteDeploymentService: _services.RemoteDeploymentService,
            unitLibraryService: _services.UnitLibraryService,
            unitUiService: _services.UnitUiService,
            validationService: _services.ValidationService);

        _boardsController = new BoardsController(
            dispatch: DispatchMessage,
            boardService: _services.BoardService);

        _validationController = new ValidationController(
            state: _program.States,
            dispatch: DispatchMessage);

        // Narrows the command stream to RaiseEvent commands and unwraps their Event payload, so
        // view models see UI events without the other commands.
        var events = _program.Commands
            .OfType<Command.RaiseEvent>()
            .Select(c => c.Event);
        
        var viewModelFactory = new ViewModelFactory(
            state: _program.States,
            events: events,
            dispatch: DispatchMessage);

        UserInterface = new UserInterface(
            state: _program.States,
            dispatch: DispatchMessage,
            viewModelFactory: viewModelFactory,
            viewModelHost: viewModelHost,
            windowFactory: windowFactory);
    }

    public UserInterface UserInterface { get; }

    public IApplicationServices ApplicationServices => _services;

    /// <summary>
    /// Every component built in the constructor is handed this method as a method group, so an
    /// override also receives their messages, not only outside callers.
    /// </summary>
    public virtual void DispatchMessage(Message message)
    {
        _program.DispatchMessage(message);
    }

    /// <summary>
    /// Completes when a TSuccessResponseMessage that passes successPredicate appears on the message
    /// stream. It faults with getException's exception when a TErrorResponseMessage passes
    /// errorPredicate instead. The predicates pick out this request's response among others of the
    /// same types.
    /// </summary>
    public async Task DispatchMessageAsync<TSuccessResponseMessage, TErrorResponseMessage>(
        Message message,
        Func<TSuccessResponseMessage, bool> successPredicate,
        Func<TErrorResponseMessage, bool> errorPredicate,
        Func<TErrorResponseMessage, Exception> getException)
        where TSuccessResponseMessage : Message
        where TErrorResponseMessage : Message
    {
        var completionSource = new TaskCompletionSource();

        var responseMessages = _program.Messages
            .Where(m => m is TSuccessResponseMessage or TErrorResponseMessage);

        // Subscribing before dispatching means a response produced synchronously during the
        // dispatch is not missed. The subscription stays open until the await finishes, and then
        // the using block removes it.
        using (responseMessages.Subscribe(m =>
               {
                   // A message can be of both types or match twice; only the first completion of
                   // the source takes effect.
                   if (m is TSuccessResponseMessage sm && successPredicate(sm))
                   {
                       completionSource.TrySetResult();
                   }

                   if (m is TErrorResponseMessage em && errorPredicate(em))
                   {
                       completionSource.TrySetException(getException(em));
                   }
               }))
        {
            DispatchMessage(message);

            await completionSource.Task;
        }
    }

    /// <summary>
    /// Works like the overload above, except that the matching success message is turned into the
    /// task's value by getResult.
    /// </summary>
    public async Task<TResult> DispatchMessageAsync<TResult, TSuccessResponseMessage, TErrorResponseMessage>(
        Message message,
        Func<TSuccessResponseMessage, bool> successPredicate,
        Func<TErrorResponseMessage, bool> errorPredicate,
        Func<TSuccessResponseMessage, TResult> getResult,
        Func<TErrorResponseMessage, Exception> getException)
        where TSuccessResponseMessage : Message
        where TErrorResponseMessage : Message
    {
        var completionSource = new TaskCompletionSource<TResult>();

        var responseMessages = _program.Messages
            .Where(m => m is TSuccessResponseMessage or TErrorResponseMessage);

        using (responseMessages.Subscribe(m =>
               {
                   if (m is TSuccessResponseMessage sm && successPredicate(sm))
                   {
                       completionSource.TrySetResult(getResult(sm));
                   }

                   if (m is TErrorResponseMessage em && errorPredicate(em))
                   {
                       completionSource.TrySetException(getException(em));
                   }
               }))
        {
            DispatchMessage(message);

            return await completionSource.Task;
        }
    }

    /// <summary>
    /// Disposes the user interface first, then the controllers and the command handler, so they
    /// stop turning changes and commands into messages. The board service comes last and is the
    /// only service this class disposes.
    /// </summary>
    public void Dispose()
    {
        UserInterface.Dispose();
        _validationController.Dispose();
        _boardsController?.Dispose();
        _commandHandler?.Dispose();
        _services?.BoardService.Dispose();
    }
}
