/*
 * Tests the TfLite model reader on models written by TfLiteFile with a zip archive appended to
 * them. The checks cover the reported shapes, types, quantization and the source of the output
 * labels. Each test writes a uniquely named temp file and deletes it in finally. LabelMetadata
 * builds the metadata flatbuffer that points the output tensor at a labels file, and WithZip
 * appends the archive that holds that file.
 */
using System.IO.Compression;
using System.Text;
using Brirotra;
using Drarelix.Units.TensorFlowLite.TfLiteModel;
using Drarelix.Viper.Object;
using Google.FlatBuffers;
using tflite;

namespace Units.Tests;

public class TfLiteModelTests
{
    [Fact]
    public void Reads_shapes_types_quantization_and_output_labels_of_a_model()
    {
        var path = Path.Combine(Path.GetTempPath(), $"model-{Guid.NewGuid():N}.tflite");
        // The metadata names labels.json as the output's axis-labels file. The zip after the model
        // carries that file with three labels.
        File.WriteAllBytes(path, WithZip(TfLiteFile.Model(LabelMetadata("labels.json")), "labels.json", "{\"labels\": [\"cat\", \"dog\", \"bird\"]}"));
        try
        {
            var model = TfLiteModelReader.LoadTfLiteModelCached(path);

            var input = (Shape)model["input_shape"];
            var output = (Shape)model["output_shape"];
            // The reader drops the leading batch dimension, so the model's [1, 4] input comes back
            // as Shape(4).
            Assert.Equal(new Shape(4), input);
            // Only the output has a labels file, so the input axis has no index names.
            Assert.Null(input[0].IndexNames);
            Assert.Equal(new Shape(3), output);
            Assert.Equal(new[] { "cat", "dog", "bird" }, output[0].IndexNames);
            Assert.Equal(ImValueType.Int8, model["input_type"]);
            // These are the scale 0.5 and zero point -3 written by TfLiteFile. The zero point
            // comes back as the double offset -3.0.
            Assert.Equal(0.5, model["input_scale"]);
            Assert.Equal(-3.0, model["input_offset"]);
            Assert.Equal("int8x8", model["quantization_type"]);
            Assert.Equal(ImValueType.Float32, model["output_type"]);
            // The float output has no quantization parameters and is reported with a scale of 1.
            Assert.Equal(1.0, model["output_scale"]);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Without_flatbuffer_metadata_takes_labels_from_the_zip_metadata_in_class_index_order()
    {
        var path = Path.Combine(Path.GetTempPath(), $"model-{Guid.NewGuid():N}.tflite");
        // Null leaves the flatbuffer without a metadata entry, so labels can only come from
        // metadata.json in the zip. Its keys are out of order (1, 0, 2), so the expected cat, dog,
        // bird result shows the names are ordered by class index.
        File.WriteAllBytes(path, WithZip(TfLiteFile.Model(null), "metadata.json", "{'name': 'yolo', 'names': {1: 'dog', 0: 'cat', 2: 'bird'}}"));
        try
        {
            var output = (Shape)TfLiteModelReader.LoadTfLiteModelCached(path)["output_shape"];

            Assert.Equal(new[] { "cat", "dog", "bird" }, output[0].IndexNames);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// Metadata that names a tensor-axis-labels file for the one output.
    /// </summary>
    private static byte[] LabelMetadata(string labelFile)
    {
        var meta = new FlatBufferBuilder(256);
        // TENSOR_AXIS_LABELS marks the file as one label per index along the tensor's axis.
        var file = AssociatedFile.CreateAssociatedFile(meta, meta.CreateString(labelFile), tflite.AssociatedFileType.TENSOR_AXIS_LABELS);
        var files = TensorMetadata.CreateAssociatedFilesVector(meta, new[] { file });
        var outputName = meta.CreateString("scores");
        // The name string and the files vector are created first, because FlatBuffers requires
        // child objects to be finished before their parent table starts.
        TensorMetadata.StartTensorMetadata(meta);
        TensorMetadata.AddName(meta, outputName);
        TensorMetadata.AddAssociatedFiles(meta, files);
        var outputMeta = TensorMetadata.EndTensorMetadata(meta);
        var outputs = SubGraphMetadata.CreateOutputTensorMetadataVector(meta, new[] { outputMeta });
        SubGraphMetadata.StartSubGraphMetadata(meta);
        SubGraphMetadata.AddOutputTensorMetadata(meta, outputs);
        var subgraphMeta = SubGraphMetadata.EndSubGraphMetadata(meta);
        var subgraphsMeta = ModelMetadata.CreateSubgraphMetadataVector(meta, new[] { subgraphMeta });
        var modelName = meta.CreateString("classifier");
        ModelMetadata.StartModelMetadata(meta);
        ModelMetadata.AddName(meta, modelName);
        ModelMetadata.AddSubgraphMetadata(meta, subgraphsMeta);
        // Finishing the root table yields the bytes that TfLiteFile stores in buffer 1.
        ModelMetadata.FinishModelMetadataBuffer(meta, ModelMetadata.EndModelMetadata(meta));
        return meta.SizedByteArray();
    }

    /// <summary>
    /// The model followed by a zip archive holding one file, as metadata writers append it.
    /// </summary>
    private static byte[] WithZip(byte[] model, string fileName, string content)
    {
        using var stream = new MemoryStream();
        // The model bytes come first, and the archive is written after them in the same stream.
        stream.Write(model);
        // leaveOpen keeps the stream usable after the archive is disposed. Disposing the archive
        // is what writes its directory, so ToArray must come after this block.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            using var entry = zip.CreateEntry(fileName).Open();
            entry.Write(Encoding.UTF8.GetBytes(content));
        }
        return stream.ToArray();
    }
}
