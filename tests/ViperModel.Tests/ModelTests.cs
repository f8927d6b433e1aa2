using System.Text.Json;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;

namespace ViperModel.Tests;

public class ModelTests
{
    [Fact]
    public void GraphEditsAddConnectAndRemove()
    {
        var unit = Unit.Compound.CreateEmpty(new UnitId("graph"), UnitInfo.Empty)
            .AddParameterInputNode(InputParameter.Real("gain", "Gain"), null, out var gain)
            .AddParameterOutputNode(OutputParameter.Create(ParameterValueType.Real, "result", "Result"), out var result)
            .AddParameterOutputNode(OutputParameter.Create(ParameterValueType.Tensor, "frames", "Frames"), out var frames);
        var value = new ParameterId("value");

        unit = unit.AddConnection(gain, value, result, value).AddConnection(gain, value, frames, value);
        Assert.Equal(3, unit.Nodes.Count);
        Assert.Equal(2, unit.Connections.Count);
        Assert.Equal(new UnitId("graph"), unit.Nodes.FindNode<Node>(gain)!.Info.OwnerUnitId);

        // A real output may feed a real input, but not a tensor one.
        Assert.True(unit.ValidateConnection(null, null, null, new(gain, value), new(result, value), out var valueType));
        Assert.Equal(ParameterValueType.Real, valueType);
        Assert.False(unit.ValidateConnection(null, null, null, new(gain, value), new(frames, value), out valueType));
        Assert.Equal(ParameterValueType.Unknown, valueType);

        // Removing a node drops its connections with it; a connection alone can be dropped too.
        unit = unit.RemoveNode(frames);
        Assert.Equal(2, unit.Nodes.Count);
        var connection = Assert.Single(unit.Connections);
        Assert.Equal(new ConnectorId(result, value), connection.TargetConnectorId);
        unit = unit with { Connections = unit.Connections.RemoveConnection(connection.Id) };
        Assert.Empty(unit.Connections);
    }

    [Fact]
    public void UserSettingsDefaultsSurviveSaveAndLoad()
    {
        var defaults = UserSettings.Default;
        Assert.Equal("127.0.0.1", defaults.ExecuteRemoteDialogHost);
        Assert.Equal(10234, defaults.ExecuteRemoteDialogPort);
        Assert.True(defaults.ShowDefaultConnectors);
        Assert.Equal(GraphUxExecutionProfile.Performance, defaults.GraphUxExecutionProfile);

        var changed = defaults with { ExecuteRemoteDialogUser = "me", GraphUxExecutionProfile = GraphUxExecutionProfile.HardwareSimilarity };
        var loaded = JsonSerializer.Deserialize<UserSettings>(JsonSerializer.Serialize(changed));
        Assert.Equal(changed, loaded);
    }
}
