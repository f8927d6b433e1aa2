/*
 * Exposes a project's node library as a bound property and turns unit ids from the view into open
 * and select messages tagged with the project file path.
 */
using System;
using System.Reactive;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using FileSystemPath = global::Brirotra.FileSystemPath;

namespace MiveLia.Viper.ViewModels.Shell;

public class ViperLibraryShellViewModel : ReactiveViewModel
{
    public ViperLibraryShellViewModel(
        FileSystemPath projectFilePath,
        IObservable<NodeLibrary> nodeLibrary,
        Action<Message> dispatch)
    {
        ProjectFilePath = projectFilePath;

        _nodeLibrary = CreateOneWayBinding(nodeLibrary, nameof(NodeLibrary));

        // Both commands take the UnitId as their parameter and pair it with the path fixed at
        // construction. One instance therefore serves a single project file.
        OpenUnitCommand = BindCommand<UnitId>(unitId => dispatch(new Message.OpenLibraryUnit(projectFilePath, unitId)));
        SelectUnitCommand = BindCommand<UnitId>(unitId => dispatch(new Message.SelectLibraryUnit(projectFilePath, unitId)));
    }

    public FileSystemPath ProjectFilePath { get; }

    public NodeLibrary NodeLibrary => _nodeLibrary.Value;

    public IReactiveCommand<UnitId> OpenUnitCommand { get; }

    public IReactiveCommand<UnitId> SelectUnitCommand { get; }

    private readonly IReactiveOneWayBinding<NodeLibrary> _nodeLibrary;
}
