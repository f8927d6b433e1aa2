using System.Reactive.Concurrency;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Infrastructure.FileSystem;
using Drarelix.Viper.Infrastructure.Process;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Drarelix.Viper.Services.Shell;
using Drarelix.Viper.Services.Shell.Boards;
using GalnoZo.Embryo.App;

namespace ViperServices.Tests;

/// <summary>
/// The graph app as 061 joins it, on this machine: the program loop over Reducer.SafeUpdate, a
/// CommandHandler and the real services of 074 on the disk, with gcc as the C compiler. The demo
/// project is a copy of Demo/ in a temporary directory.
/// </summary>
sealed class GraphApp : IDisposable
{
    private readonly EventLoopScheduler _scheduler = new();
    private readonly IProgram<State, Message, Command> _program;
    private readonly CommandHandler _commandHandler;
    private readonly List<Command> _commands = new();

    public GraphApp(IBoardService? boards = null)
    {
        Directory = System.IO.Directory.CreateTempSubdirectory("viper-services").FullName;
        foreach (var file in System.IO.Directory.EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "Demo"), "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(Directory, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Demo"), file));
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        var fileSystem = new DiskFileSystem();
        var processFactory = new ProcessFactory(fileSystem, () => new FileSystemPath("/usr/bin"));
        var boardService = boards ?? new BoardService();
        _program = Program.Create<State, Message, Command>(
            init: () => Reducer.Init(UserSettings.Default),
            update: Reducer.SafeUpdate,
            scheduler: _scheduler);
        _program.States.Subscribe(s => State = s);
        _program.Commands.Subscribe(c => { lock (_commands) _commands.Add(c); });
        _commandHandler = new CommandHandler(
            commands: _program.Commands,
            dispatch: _program.DispatchMessage,
            boardService: boardService,
            cCompilationService: new CCompilationService(fileSystem, processFactory, () => new FileSystemPath("/usr/bin"), new FileSystemPath(Path.Combine(Directory, "bin"))),
            clipboardSerializationService: new ClipboardSerializationService(),
            codeGenerationService: new CodeGenerationService(fileSystem, boardService, name => new FileSystemPath(Path.Combine(AppContext.BaseDirectory, "CodePacks", name, "Package.impack"))),
            imageSessionService: new ImageSessionService(fileSystem),
            projectService: new ProjectService(fileSystem),
            remoteDeploymentService: new RemoteDeploymentService(fileSystem, processFactory),
            unitLibraryService: new BuiltInLibrariesHere(new UnitLibraryService(fileSystem, ResolveBuiltInLibraryPath)),
            unitUiService: new UnitUiService(),
            validationService: new ValidationService(boardService));
    }

    public string Directory { get; }
    public FileSystemPath ProjectFile => new(Path.Combine(Directory, "Demo.improjv"));
    public FileSystemPath MainUnitFile => new(Path.Combine(Directory, "Main.imunit"));
    public State State { get; private set; }
    public Project Project => Assert.Single(State.Projects.Values);
    public CompoundUnitDocumentState MainDocument => Project.UnitDocumentStates[new UnitId("Demo.Main")];

    public IReadOnlyList<Command> Commands
    {
        get { lock (_commands) return _commands.ToList(); }
    }

    public IEnumerable<Event> Events => Commands.OfType<Command.RaiseEvent>().Select(c => c.Event);

    /// <summary>The lines a server printed to the output window, after the linker's notes on the nodes.</summary>
    public IEnumerable<string> ServerLines => Events.OfType<Event.WriteToOutputWindowRequested>()
        .Where(e => !e.IsError && !string.IsNullOrEmpty(e.Message) && !e.Message.StartsWith("Node ")).Select(e => e.Message);

    public void Send(params Message[] messages)
    {
        foreach (var message in messages)
            _program.DispatchMessage(message);
    }

    /// <summary>Waits until the state or the raised events show that a job is done.</summary>
    public void WaitFor(Func<GraphApp, bool> done)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        while (!(State is not null && done(this)))
        {
            Assert.True(DateTime.UtcNow < until, "The graph app did not finish in time.");
            Thread.Sleep(20);
        }
    }

    /// <summary>Loads the demo project, waits for its link, and opens its main unit.</summary>
    public GraphApp Open()
    {
        Send(new Message.EnsureProjectIsLoaded(ProjectFile));
        WaitFor(a => a.State.Projects.Values.Any(p => p.LinkResults is not null) || a.Events.OfType<Event.ShowErrorDialogRequested>().Any());
        Send(new Message.OpenUnitFile(MainUnitFile));
        WaitFor(a => a.Project.UnitDocumentStates.ContainsKey(new UnitId("Demo.Main")));
        return this;
    }

    public void Dispose()
    {
        _commandHandler.Dispose();
        _scheduler.Dispose();
    }

    private static FileSystemPath ResolveBuiltInLibraryPath(string name) =>
        new(Path.Combine(AppContext.BaseDirectory, name + ".dll"));

    /// <summary>
    /// Loads the built-in unit libraries but the live track units (MiveLia.Modules.*.Unit): they are
    /// WPF parts, which the tests can't reference, so they are not beside them.
    /// </summary>
    private sealed class BuiltInLibrariesHere(IUnitLibraryService service) : IUnitLibraryService
    {
        public IAsyncEnumerable<UnitLibrary> LoadUnitLibrariesAsync(IEnumerable<string> builtInLibraryNames, IEnumerable<FileSystemPath> customLibraryPaths) =>
            service.LoadUnitLibrariesAsync(builtInLibraryNames.Where(n => !n.StartsWith("MiveLia.Modules.")), customLibraryPaths);
    }
}
