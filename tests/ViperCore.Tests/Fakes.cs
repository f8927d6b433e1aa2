/*
 * Implements the service interfaces that the graph app's command handler calls, keeping state in
 * memory. Tests can seed inputs and inspect what was requested. Project and unit loads answer from
 * dictionaries and fail with FileNotFoundException for unknown paths. Validation builds a plain
 * link result per compound unit, code generation records each request and leaves its task pending,
 * and the board and library services report nothing. Several members only throw
 * NotSupportedException.
 */
using System.Collections.Immutable;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Services.Api;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using GalnoZo.Embryo.Entities;

namespace ViperCore.Tests;

// Small fakes of the 075 service interfaces: the real services (074) are not built yet, and the
// board service needs boards this machine lacks. Members the tests never reach throw.

/// <summary>Project files kept in memory; a path that was never stored is missing.</summary>
sealed class FakeProjectService : IProjectService
{
    public Dictionary<FileSystemPath, LoadProjectResult> Projects { get; } = new();
    public Dictionary<FileSystemPath, Unit.Compound> SavedUnits { get; } = new();
    public Dictionary<FileSystemPath, LoadUnitResult> Units { get; } = new();

    /// <summary>
    /// An unknown path yields a faulted task rather than a thrown exception, so the failure reaches
    /// the caller through the task. The message includes the path, which the missing-project test
    /// looks for.
    /// </summary>
    public Task<LoadProjectResult> LoadProjectAsync(FileSystemPath projectFilePath) =>
        Projects.TryGetValue(projectFilePath, out var result)
            ? Task.FromResult(result)
            : Task.FromException<LoadProjectResult>(new FileNotFoundException($"Could not find file '{projectFilePath.Path}'."));

    public Task<DateTime> SaveCompoundUnitAsync(Unit.Compound unit, FileSystemPath unitFilePath)
    {
        // A later save to the same path replaces the earlier one, so the dictionary holds the last
        // unit saved there.
        SavedUnits[unitFilePath] = unit;
        return Task.FromResult(new DateTime(2026, 1, 2));
    }

    /// <summary>
    /// Tests fill Units to put a changed unit on disk before sending a file-modified message.
    /// </summary>
    public Task<LoadUnitResult> LoadUnitAsync(FileSystemPath unitFilePath) =>
        Units.TryGetValue(unitFilePath, out var result)
            ? Task.FromResult(result)
            : Task.FromException<LoadUnitResult>(new FileNotFoundException($"Could not find file '{unitFilePath.Path}'."));
    public Task<CreateNativeUnitResult> CreateNativeUnitAsync(FileSystemPath location, string unitName, string mainMethodName) => throw new NotSupportedException();
    /// <summary>
    /// Saving a definition completes without storing anything.
    /// </summary>
    public Task SaveProjectDefinitionAsync(FileSystemPath projectFilePath, ProjectDefinition projectDefinition) => Task.CompletedTask;
    public Task<ProjectDefinition> LoadProjectDefinitionAsync(FileSystemPath projectFilePath) => throw new NotSupportedException();
    public Task<NodeTemplate.Collection> LoadH5FileAsNodesAsync(FileSystemPath projectFilePath) => throw new NotSupportedException();
}

/// <summary>No unit libraries: the graphs use built-in nodes only.</summary>
sealed class FakeUnitLibraryService : IUnitLibraryService
{
    public async IAsyncEnumerable<UnitLibrary> LoadUnitLibrariesAsync(IEnumerable<string> builtInLibraryNames, IEnumerable<FileSystemPath> customLibraryPaths)
    {
        // The await makes this an async iterator, which then yields no libraries.
        await Task.CompletedTask;
        yield break;
    }
}

/// <summary>Links every compound unit of the project as its own entry point, without errors.</summary>
sealed class FakeValidationService : IValidationService
{
    /// <summary>
    /// Counts link calls, so tests can see that loading links once and a LinkProject message links
    /// again.
    /// </summary>
    public int LinkCount { get; private set; }
    /// <summary>
    /// Settable per test, and every context receives these values, so a test can give a connection
    /// a tensor value.
    /// </summary>
    public ImmutableDictionary<ConnectionId, object> ConnectionValues { get; set; } = ImmutableDictionary<ConnectionId, object>.Empty;

    public Task<LinkResults> LinkProjectAsync(Project project, Hardware hardware)
    {
        LinkCount++;
        // Only compound units get a context. Each is linked as its own root path with a null
        // parent and empty errors, units and parameters.
        var units = project.ProjectUnits.Values.OfType<Unit.Compound>().ToList();
        var contexts = units.ToImmutableDictionary(u => new LinkedNodePath(u.Id, null), u => new LinkContext(
            new LinkedNodePath(u.Id, null), u.Id, false, false, ConnectionValues,
            EntityCollection<NodeId, Exception>.Empty, EntityCollection<NodeId, string>.Empty, EntityCollection<NodeId, string>.Empty,
            ImmutableDictionary<NodeId, Unit>.Empty, ImmutableDictionary<NodeId, EntityCollection<ParameterId, InputParameter>>.Empty,
            ImmutableDictionary<NodeId, EntityCollection<ParameterId, OutputParameter>>.Empty, ImmutableList<NodeId>.Empty, ImmutableList<string>.Empty));
        // Each unit maps to a single linked path, its own root.
        var paths = units.ToImmutableDictionary(u => u.Id, u => (IImmutableList<LinkedNodePath>)ImmutableList.Create(new LinkedNodePath(u.Id, null)));
        return Task.FromResult(new LinkResults(project, hardware, contexts, paths, ImmutableDictionary<UnitId, ContextTree>.Empty));
    }
}

sealed class FakeUnitUiService : IUnitUiService
{
    /// <summary>
    /// UI updates report no commands for any unit.
    /// </summary>
    public Task<UpdateUiResult> UpdateUiAsync(Project project, Hardware hardware, LinkResults linkResults, Action<Drarelix.Viper.Api.INodeUiStateSnapshot, Action<Drarelix.Viper.Api.INodeUiTransaction>> dispatchTransaction) =>
        Task.FromResult(new UpdateUiResult(ImmutableDictionary<UnitId, IImmutableDictionary<NodeId, IImmutableSet<UiCommand>>>.Empty));

    public Task ExecuteUiCommandAsync(LinkResults linkResults, LinkedNodePath linkedNodePath, Node.Unit unitNode, UiCommand uiCommand, Action<Drarelix.Viper.Api.INodeUiStateSnapshot, Action<Drarelix.Viper.Api.INodeUiTransaction>> dispatchTransaction) =>
        throw new NotSupportedException();
}

/// <summary>Keeps each request; generation itself never finishes here.</summary>
sealed class FakeCodeGenerationService : ICodeGenerationService
{
    public List<(Unit.Compound Unit, CodeGenerationConfig Config, string OutputFileName)> Requests { get; } = new();

    public Task<CodeGenerationResult> GenerateCodeAsync(Project project, Hardware hardware, Unit.Compound unit, CodeGenerationConfig config, string outputFileName, FileSystemPath? outputDirectory, MessageDelegate onMessage, CancellationToken cancellationToken)
    {
        // Keeps the unit, config and output file name of each request for the tests to inspect.
        Requests.Add((unit, config, outputFileName));
        // A fresh TaskCompletionSource's task never completes, so the generation stays in
        // progress; the generate test sees one background task left for this reason.
        return new TaskCompletionSource<CodeGenerationResult>().Task;
    }

    public Task<IImmutableList<FileSystemPath>> SaveCodeFilesAsync(FileSystemPath outputDirectory, string outputFileName, IEnumerable<CodeFile> codeFiles) => throw new NotSupportedException();
}

/// <summary>A machine without boards.</summary>
sealed class FakeBoardService : IBoardService
{
    /// <summary>
    /// The event keeps no handlers, so adding or removing one does nothing.
    /// </summary>
    public event EventHandler<BoardsConnectionsChangedEventArgs> OnBoardsChanged { add { } remove { } }
    public bool LegacyDeviceNodeServiceEnabled => false;
    /// <summary>
    /// No boards are ever available.
    /// </summary>
    public IEnumerable<Board> GetAvailableBoards() => [];
    public Task<DeviceState?> TryConfigureAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> options, TimeSpan timeout) => throw new NotSupportedException();
    public Task<bool> ResetBoardAsync(BoardId boardId, TimeSpan timeout) => throw new NotSupportedException();
    public Task<IDeviceConnection> ConnectDeviceAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> configurations, TimeSpan timeout) => throw new NotSupportedException();
    public IStaticBoardConfigurationService StaticBoardConfiguration => throw new NotSupportedException();
    public void Dispose() { }
}
