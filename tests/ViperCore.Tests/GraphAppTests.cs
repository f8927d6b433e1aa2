/*
 * Drives the graph app end to end through GraphApp, which seeds a demo project with an empty main
 * unit and a scale unit. Messages run through the reducer loop and the fake services answer them.
 * The tests cover loading and linking, graph edits, code generation through its dialog, saving,
 * reloading a changed file, a missing project and a rejected connection. They assert on state,
 * emitted commands and events, and what the fakes recorded.
 */
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace ViperCore.Tests;

public class GraphAppTests
{
    [Fact]
    public void LoadingAProjectReadsItsUnitsAndLinksIt()
    {
        using var app = new GraphApp();
        // Only the project is loaded here; no document is opened.
        app.Send(new Message.EnsureProjectIsLoaded(GraphApp.ProjectFile));

        var project = app.Project;
        Assert.Equal(GraphApp.ProjectFile, project.FilePath);
        Assert.Equal(GraphApp.MainUnitFile, project.ProjectUnitPaths[new UnitId("main")]);
        Assert.IsType<UnitFileState.Loaded>(project.ProjectUnitFileStates[GraphApp.MainUnitFile]);
        // Loading ends with a link: LinkResults is set, linking has finished and the fake counted
        // one call.
        Assert.NotNull(project.LinkResults);
        Assert.False(project.IsLinking);
        Assert.Equal(1, app.Validation.LinkCount);
        // No background tasks remain once the load and link effects have reported back.
        Assert.Empty(app.State.BackgroundTasks.Entities);
    }

    [Fact]
    public void TwoNodesAddedAndConnectedMarkTheDocumentModified()
    {
        using var app = new GraphApp().Open();
        // The helper adds an API input and a scale node and connects the input's value to the
        // scale node's frames.
        var (input, scale) = app.AddTwoConnectedNodes();

        var document = app.MainDocument;
        Assert.Equal(2, document.Unit.Nodes.Count);
        var connection = Assert.Single(document.Unit.Connections);
        Assert.Equal(input, connection.SourceNodeId);
        Assert.Equal(scale, connection.TargetNodeId);
        Assert.True(document.IsModified);
        // A graph change invalidates the earlier link, so the project needs linking again.
        Assert.True(app.Project.NeedsLinking);
    }

    [Fact]
    public void EditingAParameterOverridesItsValueOnTheNode()
    {
        using var app = new GraphApp().Open();
        var (_, scale) = app.AddTwoConnectedNodes();

        app.Send(new Message.SetConnectorDoubleValue(new ConnectorId(scale, new ParameterId("gain")), 0.5));

        var node = app.MainDocument.Unit.Nodes.FindNode<Node.Unit>(scale)!;
        // The double is stored on the node as an override keyed by the gain parameter id.
        Assert.Equal(0.5, node.ParameterValueOverrides.Entities[new ParameterId("gain")]);
    }

    [Fact]
    public void LinkingThenGeneratingCodeSendsTheGenerateCommand()
    {
        using var app = new GraphApp().Open();
        var (input, scale) = app.AddTwoConnectedNodes();

        app.Send(new Message.LinkProject(app.Project.Id));
        // Two calls in all: one from loading the project and one from this message.
        Assert.Equal(2, app.Validation.LinkCount);
        Assert.False(app.Project.NeedsLinking);

        app.Send(new Message.GenerateSourceCode());
        // The dialog starts with the API input and the scale node as its input and output.
        var dialog = app.State.CodeGenerationDialogState!;
        Assert.Equal(input, dialog.State.InputNodeId);
        Assert.Equal(scale, dialog.State.OutputNodeId);
        Assert.True(dialog.CanGenerate);

        app.Send(new Message.GenerateInCodeGenerationDialog());
        var command = Assert.Single(app.Commands.OfType<Command.GenerateCodeAsync>());
        // The name comes from the main unit's file Main.imunit without its extension, giving Main.
        Assert.Equal("Main", command.OutputFileName);
        Assert.Null(app.State.CodeGenerationDialogState);
        // The generated unit holds the input, the scale node and an API output for its tensor.
        var request = Assert.Single(app.CodeGeneration.Requests);
        Assert.Single(request.Unit.Nodes.OfType<Node.ApiInput>());
        Assert.Single(request.Unit.Nodes.OfType<Node.Unit>());
        Assert.Equal("dataout", Assert.Single(request.Unit.Nodes.OfType<Node.ApiOutput>()).SourceParameterName);
        // Two connections: input to scale frames, and scale to the added API output.
        Assert.Equal(2, request.Unit.Connections.Count);
        // The one remaining task is the generation, whose fake task never completes.
        Assert.Single(app.State.BackgroundTasks.Entities);
    }

    [Fact]
    public void GeneratingFromANodeChosenAsInputFeedsItsTargetOnlyFromTheNewApiInput()
    {
        using var app = new GraphApp().Open();
        app.Send(
            new Message.AddLibraryNodeToGraph(new NodeTemplate.Unit("First", new UnitId("scale")), 0, 0),
            new Message.AddLibraryNodeToGraph(new NodeTemplate.Unit("Second", new UnitId("scale")), 200, 0));
        var (first, second) = (app.MainDocument.Unit.Nodes.First().Id, app.MainDocument.Unit.Nodes.Last().Id);
        app.Send(new Message.AddConnectionToGraph(new ConnectorId(first, new ParameterId("result")), new ConnectorId(second, new ParameterId("frames"))));
        var connection = Assert.Single(app.MainDocument.Unit.Connections).Id;
        // The fake linker will report a tensor of 16 float32 values on the first-to-second
        // connection.
        app.Validation.ConnectionValues = app.Validation.ConnectionValues.Add(connection,
            new Drarelix.Viper.Object.Expressions.Tensor(new Brirotra.Shape(16), Drarelix.Viper.Object.ImValueType.Float32, Drarelix.Viper.Object.MemorySegment.Buffer));

        // These five messages run in order, with the scheduler drained after each.
        app.Send(new Message.LinkProject(app.Project.Id), new Message.GenerateSourceCode(),
            new Message.SetInputNodeIdInCodeGenerationDialog(first), new Message.SetOutputNodeIdInCodeGenerationDialog(second),
            new Message.GenerateInCodeGenerationDialog());

        // The first node is replaced by an API input, whose value is the only input of the second.
        var unit = Assert.Single(app.CodeGeneration.Requests).Unit;
        var input = Assert.Single(unit.Nodes.OfType<Node.ApiInput>()).Id;
        // Exactly one connection targets frames, and its source is the new API input rather than
        // the first node.
        var feed = Assert.Single(unit.Connections, c => c.TargetParameterId == new ParameterId("frames"));
        Assert.Equal(new ConnectorId(input, new ParameterId("value")), feed.SourceConnectorId);
    }

    [Fact]
    public void ANodeCollectionWhoseSourceFeedsTwoNodesIsAddedWithBothConnectionsSelected()
    {
        using var app = new GraphApp().Open();
        // Template indices are 0 for the API input and 1 and 2 for the scale nodes; both
        // connections start at the input's value.
        var collection = new NodeTemplate.Collection(
            [new NodeTemplate.ApiInput("data_in", new Brirotra.Shape(16), Drarelix.Viper.Object.ImValueType.Float32, 100, "Input features"),
             new NodeTemplate.Unit("Scale", new UnitId("scale")), new NodeTemplate.Unit("Scale", new UnitId("scale"))],
            [new ConnectionTemplate(0, new ParameterId("value"), 1, new ParameterId("frames")),
             new ConnectionTemplate(0, new ParameterId("value"), 2, new ParameterId("frames"))]);

        app.Send(new Message.AddNodeCollectionToGraph(app.MainDocument.DocumentId, collection, 0, 0));

        var document = app.MainDocument;
        // All three added nodes end up selected.
        Assert.Equal(3, document.SelectedNodeIds.Count);
        Assert.Equal(2, document.Unit.Connections.Count);
        Assert.True(document.SelectedConnectionIds.SetEquals(document.Unit.Connections.Select(c => c.Id)));
    }

    [Fact]
    public void SavingWritesTheUnitAndClearsTheModifiedFlag()
    {
        using var app = new GraphApp().Open();
        app.AddTwoConnectedNodes();

        app.Send(new Message.SaveCompoundUnit(app.MainDocument.DocumentId));

        // The fake kept the saved unit, which holds the one connection made before saving.
        Assert.Single(app.Projects.SavedUnits[GraphApp.MainUnitFile].Connections);
        Assert.False(app.MainDocument.IsModified);
        Assert.False(app.MainDocument.IsSaving);
    }

    [Fact]
    public void AModifiedDocumentWhoseFileChangedIsReloadedWhenTheUserConfirms()
    {
        using var app = new GraphApp().Open();
        app.AddTwoConnectedNodes();
        // Puts an empty main unit with a later timestamp where the next load of the main file will
        // find it.
        app.Projects.Units[GraphApp.MainUnitFile] = new Drarelix.Viper.Services.Api.LoadUnitResult(Unit.Compound.CreateEmpty(new UnitId("main"), UnitInfo.Empty), new DateTime(2026, 1, 3));

        app.Send(new Message.OnUnitFileModified(GraphApp.MainUnitFile));
        // The modified document is not reloaded at once; the app first raises an event to ask the
        // user.
        Assert.Single(app.Events.OfType<Event.ShowReloadModifiedUnitFileDialogRequested>());
        // Confirming reloads the file, replacing the edited graph with the empty unit.
        app.Send(new Message.OnReloadModifiedUnitFileDialogOk(app.Project.Id, app.MainDocument.DocumentId, false));

        Assert.Empty(app.MainDocument.Unit.Nodes);
        Assert.False(app.MainDocument.IsModified);
    }

    [Fact]
    public void AMissingProjectFileShowsAnErrorAndLoadsNothing()
    {
        using var app = new GraphApp();
        // No project is stored at this path, so the fake fails the load with
        // FileNotFoundException.
        app.Send(new Message.EnsureProjectIsLoaded(new("/projects/none/None.improjv")));

        var error = Assert.Single(app.Events.OfType<Event.ShowErrorDialogRequested>());
        // The error text carries the file name from the exception message.
        Assert.Contains("None.improjv", error.ErrorMessage);
        Assert.Empty(app.State.Projects);
        Assert.Empty(app.State.BackgroundTasks.Entities);
    }

    [Fact]
    public void AConnectionBetweenOtherValueTypesIsNotAdded()
    {
        using var app = new GraphApp().Open();
        var (input, scale) = app.AddTwoConnectedNodes();
        var before = app.MainDocument.Unit;

        // A tensor output cannot feed the real gain input.
        app.Send(new Message.AddConnectionToGraph(new ConnectorId(input, new ParameterId("value")), new ConnectorId(scale, new ParameterId("gain"))));

        // The same instance, not just an equal one: a rejected connection leaves the unit object
        // untouched.
        Assert.Same(before, app.MainDocument.Unit);
        Assert.Single(app.MainDocument.Unit.Connections);
    }
}
