using System.Runtime.InteropServices;
using Drarelix.Units.KerasModel;
using Drarelix.Units.KerasModel.Hdf5;
using Drarelix.Viper.Object;
using Drarelix.Viper.Parser;
using HDF.PInvoke;
using Model = Drarelix.Viper.Model;

namespace Units.Tests;

public class KerasModelTests
{
    private const string ModelConfig = """
        {"class_name": "Sequential", "config": {"name": "sequential", "layers": [
          {"class_name": "InputLayer", "config": {"name": "input_1", "batch_input_shape": [null, 3], "dtype": "float32"}},
          {"class_name": "Dense", "config": {"name": "dense", "units": 2, "activation": "softmax"}}]}}
        """;

    [Fact]
    public void Loads_the_layers_their_weights_and_labels_of_a_keras_h5_into_a_compound_unit()
    {
        var directory = Directory.CreateTempSubdirectory("keras").FullName;
        var path = Path.Combine(directory, "gesture.h5");
        float[,] kernel = { { 1, 2 }, { 3, 4 }, { 5, 6 } };
        WriteModel(path, kernel, new float[] { 0.5f, -0.5f });
        try
        {
            var metaData = new MetaData();
            var arguments = new ImunitExpressionParser();
            arguments.SetValues(new Dictionary<string, object> { ["File"] = "gesture.h5" });

            var unit = Assert.IsType<Model.Unit.Compound>(KerasModel.LoadNetwork(metaData, new KerasLayers(directory), arguments));

            Assert.Equal("Network (gesture.h5)", unit.Info.DisplayName);
            Assert.Equal("2.15.0", metaData.Objects["Keras Version"]);
            var layers = unit.Nodes.OfType<Model.Node.Unit>().ToDictionary(n => n.UnitId.Id);
            Assert.Equal(new[] { KerasLayers.Dense, KerasLayers.Input, "Drarelix.Units.Math.Labels" }.Order(), layers.Keys.Order());
            Assert.True(layers[KerasLayers.Input].ParameterValueOverrides.TryGet(new Model.ParameterId("shape"), out var shape));
            Assert.Equal(new Brirotra.Shape(3), shape);
            var dense = layers[KerasLayers.Dense].ParameterValueOverrides;
            Assert.True(dense.TryGet(new Model.ParameterId("units"), out var units) && (int)units == 2);
            Assert.True(dense.TryGet(new Model.ParameterId("activation"), out var activation) && (string)activation == "softmax");
            Assert.True(dense.TryGet(new Model.ParameterId("weight"), out var weight));
            Assert.Equal(kernel, weight);
            Assert.True(dense.TryGet(new Model.ParameterId("bias"), out var bias));
            Assert.Equal(new float[] { 0.5f, -0.5f }, bias);
            Assert.True(layers["Drarelix.Units.Math.Labels"].ParameterValueOverrides.TryGet(new Model.ParameterId("axis_labels"), out var labels));
            Assert.Equal("rest,wave", labels);
            // input -> Input layer -> Dense -> Labels -> output
            Assert.Equal(4, unit.Connections.Count());
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// A Keras file as the h5 writer lays it out: model config and label mapping as root
    /// attributes, and each layer's weights as datasets named in its weight_names attribute.
    /// </summary>
    private static void WriteModel(string path, float[,] kernel, float[] bias)
    {
        var file = H5F.create(path, H5F.ACC_TRUNC);
        var weights = H5G.create(file, "model_weights");
        var layer = H5G.create(weights, "dense");
        WriteStrings(layer, "weight_names", "dense/kernel:0", "dense/bias:0");
        var group = H5G.create(layer, "dense");
        WriteFloats(group, "kernel:0", kernel, 3, 2);
        WriteFloats(group, "bias:0", bias, 2);
        H5G.close(group);
        H5G.close(layer);
        H5G.close(weights);
        H5F.close(file);

        using var hdf5 = Hdf5File.Open(path, true);
        hdf5.SetAttributeStringArray("/", "backend", "tensorflow");
        hdf5.SetAttributeStringArray("/", "keras_version", "2.15.0");
        hdf5.SetAttributeStringArray("/", "model_config", ModelConfig);
        hdf5.SetAttributeStringArray("/", "mapping", """{"wave": 1, "rest": 0}""");
    }

    private static void WriteFloats(long location, string name, Array values, params ulong[] dims)
    {
        var space = H5S.create_simple(dims.Length, dims, null);
        var dataset = H5D.create(location, name, H5T.NATIVE_FLOAT, space);
        var handle = GCHandle.Alloc(values, GCHandleType.Pinned);
        H5D.write(dataset, H5T.NATIVE_FLOAT, H5S.ALL, H5S.ALL, H5P.DEFAULT, handle.AddrOfPinnedObject());
        handle.Free();
        H5D.close(dataset);
        H5S.close(space);
    }

    private static void WriteStrings(long location, string name, params string[] values)
    {
        var type = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
        var space = H5S.create_simple(1, new[] { (ulong)values.Length }, null);
        var attribute = H5A.create(location, name, type, space);
        var pointers = values.Select(v => Marshal.StringToCoTaskMemUTF8(v)).ToArray();
        var handle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
        H5A.write(attribute, type, handle.AddrOfPinnedObject());
        handle.Free();
        Array.ForEach(pointers, Marshal.FreeCoTaskMem);
        H5A.close(attribute);
        H5S.close(space);
        H5T.close(type);
    }
}
