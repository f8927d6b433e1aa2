using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using GalnoZo.Embryo.App;

namespace ViperCore.Tests;

/// <summary>
/// The graph app as 061's ApplicationBase joins it: one program loop over Reducer.SafeUpdate whose
/// commands go to a CommandHandler, here on a scheduler the test runs until nothing is left.
/// </summary>
sealed class GraphApp : IDisposable
{
    public static readonly FileSystemPath ProjectFile = new("/projects/demo/Demo.improjv");
    public static readonly FileSystemPath MainUnitFile = new("/projects/demo/Main.imunit");

    private readonly HistoricalScheduler _scheduler = new();
    private readonly IProgram<State, Message, Command> _program;
    private readonly CommandHandler _commandHandler;

    public GraphApp()
    {
        var definition = new ProjectDefinition(new ProjectId(Guid.NewGuid()), false, ImmutableList<FileSystemPath>.Empty, ImmutableList<string>.Empty, ImmutableDictionary<UnitId, CodeGenerationParams>.Empty);
        var main = Unit.Compound.CreateEmpty(new UnitId("main"), UnitInfo.Empty);
        // The scale unit passes its frames through and takes a real gain parameter.
        var scale = Unit.Compound.CreateEmpty(new UnitId("scale"), UnitInfo.Empty)
            .AddParameterInputNode(InputParameter.Tensor("frames", "Frames"), null, out var frames)
            .AddParameterInputNode(InputParameter.Real("gain", "Gain"), null, out _)
            .AddParameterOutputNode(OutputParameter.Create(ParameterValueType.Tensor, "result", "Result"), out var result);
        scale = scale.AddConnection(frames, new ParameterId("value"), result, new ParameterId("value"));
        var loaded = new DateTime(2026, 1, 1);
        Projects.Projects[ProjectFile] = new LoadProjectResult(definition,
            ImmutableDictionary<FileSystemPath, (Unit, DateTime)>.Empty.Add(MainUnitFile, (main, loaded)).Add(new("/projects/demo/Scale.imunit"), (scale, loaded)),
            ImmutableDictionary<FileSystemPath, string>.Empty,
            ImmutableDictionary<FileSystemPath, IImmutableList<Drarelix.Viper.Fragments.CodeFragment>>.Empty,
            ImmutableDictionary<FileSystemPath, string>.Empty);

        _program = Program.Create<State, Message, Command>(
            init: () => Reducer.Init(UserSettings.Default),
            update: Reducer.SafeUpdate,
            scheduler: _scheduler);
        _program.States.Subscribe(s => State = s);
        _program.Commands.Subscribe(Commands.Add);
        _commandHandler = new CommandHandler(
            commands: _program.Commands,
            dispatch: _program.DispatchMessage,
            boardService: new FakeBoardService(),
            cCompilationService: null,
            clipboardSerializationService: null,
            codeGenerationService: CodeGeneration,
            imageSessionService: null,
            projectService: Projects,
            remoteDeploymentService: null,
            unitLibraryService: new FakeUnitLibraryService(),
            unitUiService: new FakeUnitUiService(),
            validationService: Validation);
        _scheduler.Start();
    }

    public FakeProjectService Projects { get; } = new();
    public FakeValidationService Validation { get; } = new();
    public FakeCodeGenerationService CodeGeneration { get; } = new();
    public List<Command> Commands { get; } = new();
    public State State { get; private set; }

    public IEnumerable<Event> Events => Commands.OfType<Command.RaiseEvent>().Select(c => c.Event);

    public Project Project => Assert.Single(State.Projects.Values);

    public CompoundUnitDocumentState MainDocument => Project.UnitDocumentStates[new UnitId("main")];

    /// <summary>Sends the messages in order and runs the loop until every effect has reported back.</summary>
    public void Send(params Message[] messages)
    {
        foreach (var message in messages)
        {
            _program.DispatchMessage(message);
            _scheduler.Start();
        }
    }

    /// <summary>Loads the demo project and opens its main unit.</summary>
    public GraphApp Open()
    {
        Send(new Message.EnsureProjectIsLoaded(ProjectFile), new Message.OpenUnitFile(MainUnitFile));
        return this;
    }

    /// <summary>
    /// Adds an API input and a node of the scale unit to the main unit, connects the input to the
    /// scale frames, and returns both node ids.
    /// </summary>
    public (NodeId Input, NodeId Scale) AddTwoConnectedNodes()
    {
        Send(
            new Message.AddLibraryNodeToGraph(new NodeTemplate.ApiInput("data_in", new Shape(16), Drarelix.Viper.Object.ImValueType.Float32, 100, "Input features"), 0, 0),
            new Message.AddLibraryNodeToGraph(new NodeTemplate.Unit("Scale", new UnitId("scale")), 200, 0));
        var nodes = MainDocument.Unit.Nodes;
        var input = nodes.OfType<Node.ApiInput>().Single().Id;
        var scale = nodes.OfType<Node.Unit>().Single().Id;
        Send(new Message.AddConnectionToGraph(new ConnectorId(input, new ParameterId("value")), new ConnectorId(scale, new ParameterId("frames"))));
        return (input, scale);
    }

    public void Dispose() => _commandHandler.Dispose();
}
