/*
 * Builds a minimal TensorFlow Lite model in memory with the FlatBuffers builder. It has one
 * subgraph whose tensor 0 is the input and tensor 1 the output, plus two buffers. Model readers
 * can then be tested without a real model file.
 */
using Google.FlatBuffers;
using tflite;

namespace Units.Tests;

/// <summary>Writes .tflite model files for the tests (also linked into ViperServices.Tests).</summary>
public static class TfLiteFile
{
    /// <summary>
    /// An int8 [1, 4] input and a float [1, 3] output, with the metadata (if any) in buffer 1.
    /// </summary>
    public static byte[] Model(byte[]? metadataBuffer)
    {
        var b = new FlatBufferBuilder(1024);
        // One scale and zero-point pair, 0.5 and -3, which the reader test expects back as
        // input_scale and input_offset.
        var quantization = QuantizationParameters.CreateQuantizationParameters(b,
            QuantizationParameters.CreateScaleVector(b, new[] { 0.5f }),
            QuantizationParameters.CreateZeroPointVector(b, new[] { -3L }));
        var input = Tensor.CreateTensor(b, Tensor.CreateShapeVector(b, new[] { 1, 4 }), TensorType.INT8, quantization);
        var output = Tensor.CreateTensor(b, Tensor.CreateShapeVector(b, new[] { 1, 3 }), TensorType.FLOAT32);
        var subgraph = SubGraph.CreateSubGraph(b,
            SubGraph.CreateTensorsVector(b, new[] { input, output }),
            SubGraph.CreateInputsVector(b, new[] { 0 }),
            SubGraph.CreateOutputsVector(b, new[] { 1 }));
        // Buffer 0 stays empty and buffer 1 holds the metadata bytes. With no metadata, buffer 1
        // is an empty vector, so the buffer indices are the same either way.
        var buffers = tflite.Model.CreateBuffersVector(b, new[]
        {
            tflite.Buffer.CreateBuffer(b),
            tflite.Buffer.CreateBuffer(b, tflite.Buffer.CreateDataVector(b, metadataBuffer ?? []))
        });
        // The TFLITE_METADATA entry points at buffer index 1. A null argument gives an empty
        // vector, so the model carries no metadata entry.
        var metadata = tflite.Model.CreateMetadataVector(b, metadataBuffer == null ? [] : new[] { Metadata.CreateMetadata(b, b.CreateString("TFLITE_METADATA"), 1) });
        var subgraphs = tflite.Model.CreateSubgraphsVector(b, new[] { subgraph });
        // Every vector and string is created before StartModel, because FlatBuffers cannot build
        // other objects while a table is open.
        tflite.Model.StartModel(b);
        tflite.Model.AddSubgraphs(b, subgraphs);
        tflite.Model.AddBuffers(b, buffers);
        tflite.Model.AddMetadata(b, metadata);
        tflite.Model.FinishModelBuffer(b, tflite.Model.EndModel(b));
        return b.SizedByteArray();
    }
}
