/*
 * Checks model logic in memory only. It covers graph edits on a compound unit (adding parameter
 * nodes, connecting them, type-checking connections, removing nodes and connections), a JSON round
 * trip of user settings, zooming a view around a graph point, and how a project hands a freed unit
 * id to a file that held a duplicate of it.
 */
using System.Collections.Immutable;
using System.Text.Json;
using Brirotra;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;

namespace ViperModel.Tests;

public class ModelTests
{
    [Fact]
    public void GraphEditsAddConnectAndRemove()
    {
        // Each Add call returns a new unit and gives the new node's id through out. The chain ends
        // with one input node and two output nodes.
        var unit = Unit.Compound.CreateEmpty(new UnitId("graph"), UnitInfo.Empty)
            .AddParameterInputNode(InputParameter.Real("gain", "Gain"), null, out var gain)
            .AddParameterOutputNode(OutputParameter.Create(ParameterValueType.Real, "result", "Result"), out var result)
            .AddParameterOutputNode(OutputParameter.Create(ParameterValueType.Tensor, "frames", "Frames"), out var frames);
        // The same parameter id names both ends of every connection made below.
        var value = new ParameterId("value");

        unit = unit.AddConnection(gain, value, result, value).AddConnection(gain, value, frames, value);
        Assert.Equal(3, unit.Nodes.Count);
        Assert.Equal(2, unit.Connections.Count);
        // A node added to the unit carries that unit's id as its owner.
        Assert.Equal(new UnitId("graph"), unit.Nodes.FindNode<Node>(gain)!.Info.OwnerUnitId);

        // A real output may feed a real input, but not a tensor one.
        Assert.True(unit.ValidateConnection(null, null, null, new(gain, value), new(result, value), out var valueType));
        // On success valueType is the type the connection carries. On rejection it is Unknown.
        Assert.Equal(ParameterValueType.Real, valueType);
        Assert.False(unit.ValidateConnection(null, null, null, new(gain, value), new(frames, value), out valueType));
        Assert.Equal(ParameterValueType.Unknown, valueType);

        // Removing a node drops its connections with it; a connection alone can be dropped too.
        unit = unit.RemoveNode(frames);
        Assert.Equal(2, unit.Nodes.Count);
        var connection = Assert.Single(unit.Connections);
        Assert.Equal(new ConnectorId(result, value), connection.TargetConnectorId);
        // The unit is changed with a with-expression that swaps in a connection collection without
        // that id. Nothing is edited in place.
        unit = unit with { Connections = unit.Connections.RemoveConnection(connection.Id) };
        Assert.Empty(unit.Connections);
    }

    [Fact]
    public void UserSettingsDefaultsSurviveSaveAndLoad()
    {
        var defaults = UserSettings.Default;
        // These literal defaults are pinned here, so changing any of them fails this test.
        Assert.Equal("127.0.0.1", defaults.ExecuteRemoteDialogHost);
        Assert.Equal(10234, defaults.ExecuteRemoteDialogPort);
        Assert.True(defaults.ShowDefaultConnectors);
        Assert.Equal(GraphUxExecutionProfile.Performance, defaults.GraphUxExecutionProfile);

        // One string field and one enum field move away from their defaults, so the round trip
        // must carry both kinds.
        var changed = defaults with { ExecuteRemoteDialogUser = "me", GraphUxExecutionProfile = GraphUxExecutionProfile.HardwareSimilarity };
        var loaded = JsonSerializer.Deserialize<UserSettings>(JsonSerializer.Serialize(changed));
        // Deserializing the serialized copy must give a value equal to the changed settings, field
        // by field.
        Assert.Equal(changed, loaded);
    }

    [Fact]
    public void ZoomKeepsThePointUnderTheCursor()
    {
        // The canvas shows graph point g at Scale * (g + Offset); the wheel passes g.
        var view = new ViewTransform(10, -4, 1);
        // With the third argument 1, the scale goes from 1 to 2. Point x=5 was shown at 1 * (5 +
        // 10) = 15, so 2 * (5 + OffsetX) = 15 gives OffsetX = 2.5. Point y=20 was at 1 * (20 - 4)
        // = 16, so OffsetY = -12.
        var zoomed = view.ZoomAroundPoint(5, 20, 1);
        Assert.Equal(2, zoomed.Scale);
        // The trailing 9 is the number of decimal places Assert.Equal compares.
        Assert.Equal(1 * (5 + 10), zoomed.Scale * (5 + zoomed.OffsetX), 9);
        Assert.Equal(1 * (20 - 4), zoomed.Scale * (20 + zoomed.OffsetY), 9);
    }

    [Fact]
    public void DuplicateUnitTakesOverAFreedId()
    {
        var x = Unit.Compound.CreateEmpty(new UnitId("x"), UnitInfo.Empty);
        var y = Unit.Compound.CreateEmpty(new UnitId("y"), UnitInfo.Empty);
        // File a holds x and file c holds y. File b has its own state, LoadedDuplicate of x, but
        // no entry in either id-path map.
        FileSystemPath a = new("/p/a.imunit"), b = new("/p/b.imunit"), c = new("/p/sub/c.imunit");
        var id = new ProjectId(Guid.NewGuid());
        // Only the maps this case reads are filled. The other arguments are empty, null! or false.
        var project = new Project(id, new("/p/p.improj"),
            new ProjectDefinition(id, false, ImmutableList<FileSystemPath>.Empty, ImmutableList<string>.Empty, ImmutableDictionary<UnitId, CodeGenerationParams>.Empty),
            NodeLibrary.Empty, ImmutableList<UnitLibrary>.Empty, ImmutableDictionary<UnitId, Unit>.Empty,
            ImmutableDictionary<UnitId, Unit>.Empty.Add(x.Id, x).Add(y.Id, y),
            ImmutableDictionary<UnitId, FileSystemPath>.Empty.Add(x.Id, a).Add(y.Id, c),
            ImmutableDictionary<FileSystemPath, UnitId>.Empty.Add(a, x.Id).Add(c, y.Id),
            ImmutableDictionary<FileSystemPath, UnitFileState>.Empty.Add(a, new UnitFileState.Loaded(default))
                .Add(b, new UnitFileState.LoadedDuplicate(default, x)).Add(c, new UnitFileState.Loaded(default)),
            ImmutableDictionary<UnitId, CompoundUnitDocumentState>.Empty, null!, false, false, false);

        // A failed reload of a frees id x; the duplicate b takes it over at the next deletion.
        project = project.StartLoadingProjectUnit(a).OnProjectUnitLoadFailed(a, new Exception("bad"));
        // Deleting c directly and deleting its directory /p/sub are each applied to the same
        // starting project. Both must let b take over id x.
        foreach (var promoted in new[] { project.OnUnitFileDeleted(c), project.OnDirectoryDeleted(new("/p/sub")) })
        {
            Assert.Equal(b, promoted.FindUnitPath(x.Id));
            // Assert.Same requires b to now map to the very unit instance kept in its duplicate
            // state.
            Assert.Same(x, promoted.FindProjectUnit(b));
        }
    }
}
