using System.Runtime.InteropServices;
using System.Text;
using HDF.PInvoke;

namespace Natrix.Tests;

/// <summary>
/// Writes a small Keras (2.x layout) .h5 model: model_config on the root and, per layer,
/// /model_weights/{layer} with weight_names and its float32 data sets.
/// </summary>
public static class KerasH5
{
    public static void Write(string path, string modelConfig, string imModelConfig, params (string layer, string weight, int[] dims, float[] values)[] weights)
    {
        long file = H5F.create(path, H5F.ACC_TRUNC);
        WriteStrings(file, "model_config", modelConfig);
        if (imModelConfig != null)
        {
            WriteStrings(file, "immodel_config", imModelConfig);
        }
        WriteStrings(file, "backend", "tensorflow");
        WriteStrings(file, "keras_version", "2.4.0");
        long root = H5G.create(file, "model_weights");
        foreach (var layer in weights.GroupBy(x => x.layer))
        {
            long group = H5G.create(root, layer.Key);
            WriteStrings(group, "weight_names", layer.Select(x => $"{layer.Key}/{x.weight}:0").ToArray());
            long inner = H5G.create(group, layer.Key);
            foreach (var w in layer)
            {
                long space = H5S.create_simple(w.dims.Length, w.dims.Select(d => (ulong)d).ToArray(), null);
                long set = H5D.create(inner, w.weight + ":0", H5T.NATIVE_FLOAT, space);
                GCHandle handle = GCHandle.Alloc(w.values, GCHandleType.Pinned);
                H5D.write(set, H5T.NATIVE_FLOAT, H5S.ALL, H5S.ALL, H5P.DEFAULT, handle.AddrOfPinnedObject());
                handle.Free();
                H5D.close(set);
                H5S.close(space);
            }
            H5G.close(inner);
            H5G.close(group);
        }
        H5G.close(root);
        H5F.close(file);
    }

    /// <summary>
    /// A Dense layer of 3 units with the given activation over 4 inputs; with modelXml the file
    /// also carries an immodel_config whose preprocessor passes the 4 inputs through, or the given
    /// preprocessor element.
    /// </summary>
    public static void WriteDense(string path, string activation, bool modelXml = false, string preprocessor = "<Preprocessor intype=\"f32\" inshape=\"[4]\" />")
    {
        Write(path,
            "{\"class_name\": \"Sequential\", \"config\": {\"name\": \"dense_model\", \"layers\": [" +
            "{\"class_name\": \"Dense\", \"config\": {\"name\": \"dense\", \"units\": 3, \"activation\": \"" + activation + "\", \"dtype\": \"float32\", \"batch_input_shape\": [null, 4]}}]}}",
            modelXml ? $"<MiveLia><Model name=\"dense_model\">{preprocessor}</Model></MiveLia>" : null,
            ("dense", "kernel", new[] { 4, 3 }, Enumerable.Range(0, 12).Select(i => (i - 6) / 10f).ToArray()),
            ("dense", "bias", new[] { 3 }, new[] { 0.1f, -0.2f, 0.3f }));
    }

    /// <summary>A Conv1D layer of 2 filters, kernel 3, over 8 steps of 2 channels.</summary>
    public static void WriteConv1D(string path)
    {
        Write(path,
            "{\"class_name\": \"Sequential\", \"config\": {\"name\": \"conv_model\", \"layers\": [" +
            "{\"class_name\": \"Conv1D\", \"config\": {\"name\": \"conv1d\", \"filters\": 2, \"kernel_size\": [3], \"strides\": [1], \"padding\": \"valid\", \"dilation_rate\": [1], \"activation\": \"relu\", \"dtype\": \"float32\", \"batch_input_shape\": [null, 8, 2]}}]}}",
            null,
            ("conv1d", "kernel", new[] { 3, 2, 2 }, Enumerable.Range(0, 12).Select(i => (i % 5 - 2) / 4f).ToArray()),
            ("conv1d", "bias", new[] { 2 }, new[] { 0.5f, -0.5f }));
    }

    /// <summary>
    /// The model_config of a Sequential model, or of a Functional one whose layers each take the
    /// layer before; a layer is its class name, its name and the rest of its config.
    /// </summary>
    public static string ModelConfig(bool functional, params (string className, string name, string config)[] layers)
    {
        var json = layers.Select((x, i) => $"{{\"class_name\": \"{x.className}\", \"name\": \"{x.name}\", " +
            $"\"config\": {{\"name\": \"{x.name}\", \"dtype\": \"float32\"{(x.config == "" ? "" : ", " + x.config)}}}, " +
            $"\"inbound_nodes\": [{(i == 0 ? "" : $"[[\"{layers[i - 1].name}\", 0, 0, {{}}]]")}]}}");
        return $"{{\"class_name\": \"{(functional ? "Functional" : "Sequential")}\", \"config\": {{\"name\": \"model\", \"layers\": [{string.Join(", ", json)}]}}}}";
    }

    /// <summary>count values in (-0.5, 0.5) that differ with seed.</summary>
    public static float[] Values(int count, int seed) => Enumerable.Range(0, count).Select(i => MathF.Sin(i * 0.7f + seed) / 2).ToArray();

    private static void WriteStrings(long location, string name, params string[] values)
    {
        long type = H5T.create(H5T.class_t.STRING, H5T.VARIABLE);
        H5T.set_cset(type, H5T.cset_t.UTF8);
        long space = values.Length == 1 ? H5S.create(H5S.class_t.SCALAR) : H5S.create_simple(1, new[] { (ulong)values.Length }, null);
        long attribute = H5A.create(location, name, type, space);
        var handles = values.Select(v => GCHandle.Alloc(Encoding.UTF8.GetBytes(v + "\0"), GCHandleType.Pinned)).ToArray();
        var pointers = handles.Select(h => h.AddrOfPinnedObject()).ToArray();
        GCHandle pointerHandle = GCHandle.Alloc(pointers, GCHandleType.Pinned);
        H5A.write(attribute, type, pointerHandle.AddrOfPinnedObject());
        pointerHandle.Free();
        foreach (var handle in handles)
        {
            handle.Free();
        }
        H5A.close(attribute);
        H5S.close(space);
        H5T.close(type);
    }
}
