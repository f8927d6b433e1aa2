/*
 * Represents one project directory in the shell. It exposes load state from the given streams and
 * three commands that dispatch project messages.
 */
using System;
using System.Reactive;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using FileSystemPath = global::Brirotra.FileSystemPath;

namespace MiveLia.Viper.ViewModels.Shell;

public class ViperProjectShellViewModel : ReactiveViewModel
{
    public ViperProjectShellViewModel(
        FileSystemPath projectDirectory,
        IObservable<bool> isLoaded,
        IObservable<bool> hasLoadErrors,
        Action<Message> dispatch)
    {
        ProjectDirectory = projectDirectory;

        _isLoaded = CreateOneWayBinding(isLoaded, nameof(IsLoaded));
        _hasLoadErrors = CreateOneWayBinding(hasLoadErrors, nameof(HasLoadErrors));

        // These commands take the project file path as a parameter rather than using
        // ProjectDirectory, so the caller decides which file each message names. The messages and
        // reload commands receive isLoaded along with their action. ExpandCommand is bound without
        // it, so it stays tied to no load state.
        ShowProjectMessagesCommand = BindCommand<FileSystemPath>(projectFilePath => dispatch(new Message.ShowProjectMessages(projectFilePath)), isLoaded);
        ReloadCommand = BindCommand<FileSystemPath>(projectFilePath => dispatch(new Message.ReloadProject(projectFilePath)), isLoaded);
        ExpandCommand = BindCommand<FileSystemPath>(projectFilePath => dispatch(new Message.EnsureProjectIsLoaded(projectFilePath)));
    }

    public FileSystemPath ProjectDirectory { get; }

    public bool IsLoaded => _isLoaded.Value;

    public bool HasLoadErrors => _hasLoadErrors.Value;

    public IReactiveCommand<FileSystemPath> ShowProjectMessagesCommand { get; }

    public IReactiveCommand<FileSystemPath> ReloadCommand { get; }

    public IReactiveCommand<FileSystemPath> ExpandCommand { get; }

    private readonly IReactiveOneWayBinding<bool> _isLoaded;
    private readonly IReactiveOneWayBinding<bool> _hasLoadErrors;
}
