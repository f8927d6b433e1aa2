/*
 * Exposes the remote-execution dialog's state to a view as six editable properties and four
 * commands. Every edit or action leaves as a message; the class never changes state itself. Each
 * property reads and writes the Value of a two-way binding built in the constructor. That binding
 * pairs one field of the incoming dialog-state stream with a lambda that wraps a new value in its
 * matching Message. The commands also only dispatch messages, so whoever owns the dispatch
 * delegate and the state stream decides how the dialog actually changes.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Dialogs;

public class ExecuteRemoteDialogViewModel : ReactiveViewModel
{
    public ExecuteRemoteDialogViewModel(
        IObservable<ExecuteRemoteDialogState> dialogState,
        Action<Message> dispatch)
        : base(scheduler: null)
    {
        // Each binding takes a projection of the shared state stream, a dispatch lambda and the
        // property name via nameof, so renaming a property keeps its binding name in step.
        _hostBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.Host),
            v => dispatch(new Message.SetHostInExecuteRemoteDialog(v)),
            nameof(Host));

        _firstPortBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.FirstPort),
            v => dispatch(new Message.SetFirstPortInExecuteRemoteDialog(v)),
            nameof(FirstPort));

        _deployServerBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.DeployServer),
            v => dispatch(new Message.SetDeployServerInExecuteRemoteDialog(v)),
            nameof(DeployServer));

        _userBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.User),
            v => dispatch(new Message.SetUserInExecuteRemoteDialog(v)),
            nameof(User));

        _locationBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.Location),
            v => dispatch(new Message.SetLocationInExecuteRemoteDialog(v)),
            nameof(Location));

        _commandLineBinding = CreateTwoWayBinding(
            dialogState.Select(s => s.CommandLine),
            v => dispatch(new Message.SetCommandLineInExecuteRemoteDialog(v)),
            nameof(CommandLine));

        // Commands carry no logic of their own: Reset, Start and Cancel send parameterless
        // messages, while SaveServer forwards the FileSystemPath it is invoked with.
        ResetCommandLineCommand = BindCommand(
            () => dispatch(new Message.ResetCommandLineInExecuteRemoteDialog()));

        SaveServerCommand = BindCommand<FileSystemPath>(
            path => dispatch(new Message.SaveServerInExecuteRemoteDialog(path)));

        StartCommand = BindCommand(
            () => dispatch(new Message.StartInExecuteRemoteDialog()));

        CancelCommand = BindCommand(
            () => dispatch(new Message.CancelInExecuteRemoteDialog()));
    }

    public string Host
    {
        get => _hostBinding.Value;
        set => _hostBinding.Value = value;
    }

    public int FirstPort
    {
        get => _firstPortBinding.Value;
        set => _firstPortBinding.Value = value;
    }

    public bool DeployServer
    {
        get => _deployServerBinding.Value;
        set => _deployServerBinding.Value = value;
    }

    public string User
    {
        get => _userBinding.Value;
        set => _userBinding.Value = value;
    }

    public string Location
    {
        get => _locationBinding.Value;
        set => _locationBinding.Value = value;
    }

    public string CommandLine
    {
        get => _commandLineBinding.Value;
        set => _commandLineBinding.Value = value;
    }

    public IReactiveCommand ResetCommandLineCommand { get; }

    public IReactiveCommand<FileSystemPath> SaveServerCommand { get; }

    public IReactiveCommand StartCommand { get; }

    public IReactiveCommand CancelCommand { get; }

    /// <summary>
    /// One binding per editable property, assigned only in the constructor; the property getters
    /// return their Value.
    /// </summary>
    private readonly IReactiveTwoWayBinding<string> _hostBinding;
    private readonly IReactiveTwoWayBinding<int> _firstPortBinding;
    private readonly IReactiveTwoWayBinding<bool> _deployServerBinding;
    private readonly IReactiveTwoWayBinding<string> _userBinding;
    private readonly IReactiveTwoWayBinding<string> _locationBinding;
    private readonly IReactiveTwoWayBinding<string> _commandLineBinding;
}
