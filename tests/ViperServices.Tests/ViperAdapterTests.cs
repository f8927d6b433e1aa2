/*
 * Builds a minimal Keras HDF5 file whose immodel_config attribute carries a preprocessor, and
 * pairs it with a TensorFlow Lite file. It runs ViperAdapter.BuildAsync with Q15 quantization for
 * generic C99 and then checks the generated source and header. The C must call the quantize,
 * scale, clip, dequantize and tflite functions, and the header must declare the IMAI_-prefixed
 * compute function.
 */
using Drarelix.Units.KerasModel.Hdf5;
using Drarelix.Viper.Model;
using Drarelix.Viper.NatrixAdapter;
using Drarelix.Viper.NatrixAdapter.Api;
using HDF.PInvoke;
using Units.Tests;

namespace ViperServices.Tests;

public class ViperAdapterTests
{
    /// <summary>
    /// A Keras file whose preprocessor halves its input (one Math.Scale unit), then clips it with
    /// the old name of Math.Clip.
    /// </summary>
    private const string Preprocessor = """
        <MiveLia><Model><Preprocessor intype="f32" inshape="[4]" infreq="100">
          <Unit id="Drarelix.Units.Math.Scale"><Argument param="A" type="float">0.5</Argument></Unit>
          <Unit id="Core.Math.Clip"><Argument param="min" type="float">-1</Argument><Argument param="max" type="float">1</Argument></Unit>
        </Preprocessor></Model></MiveLia>
        """;

    /// <summary>
    /// The model has only an input layer of four float32 values, matching the preprocessor's
    /// inshape of [4].
    /// </summary>
    private const string ModelConfig = """
        {"class_name": "Sequential", "config": {"name": "sequential", "layers": [
          {"class_name": "InputLayer", "config": {"name": "input_1", "batch_input_shape": [null, 4], "dtype": "float32"}}]}}
        """;

    [Fact]
    public async Task BuildWritesCForAQuantizedPreprocessor()
    {
        var directory = Directory.CreateTempSubdirectory("viper-adapter").FullName;
        var h5 = Path.Combine(directory, "model.h5");
        // H5F.create makes an empty file, and closing its handle at once lets Hdf5File.Open reopen
        // it.
        H5F.close(H5F.create(h5, H5F.ACC_TRUNC));
        using (var file = Hdf5File.Open(h5, true))
        {
            // All four attributes sit on the root group "/", and immodel_config holds the
            // preprocessor XML as a string.
            file.SetAttributeStringArray("/", "backend", "tensorflow");
            file.SetAttributeStringArray("/", "keras_version", "2.15.0");
            file.SetAttributeStringArray("/", "model_config", ModelConfig);
            file.SetAttributeStringArray("/", "immodel_config", Preprocessor);
        }

        File.WriteAllBytes(Path.Combine(directory, "model.tflite"), TfLiteFile.Model(null));
        // The output directory is the same temp directory, so preprocessor.c and preprocessor.h
        // are read from it below.
        await new ViperAdapter().BuildAsync(h5, Path.Combine(directory, "model.tflite"), 4096, false,
            [], PreprocessorQuantization.Q15, CodeGenerationTargetPlatform.GenericC99,
            "[4]", 100, directory, false, "IMAI_", "preprocessor", ["yes", "no"], [], CancellationToken.None);

        var c = File.ReadAllText(Path.Combine(directory, "preprocessor.c"));
        // With Q15 the C must hold quantize and dequantize calls besides the float32 scale and
        // clip calls.
        Assert.Contains("quantize_q15(", c);
        Assert.Contains("scale_f32(", c);
        Assert.Contains("clip_f32(", c);
        Assert.Contains("dequantize_q15(", c);
        Assert.Contains("tflite_invoke(", c);
        // The header's file name comes from the "preprocessor" argument, and its function prefix
        // comes from "IMAI_".
        Assert.Contains("IMAI_compute(", File.ReadAllText(Path.Combine(directory, "preprocessor.h")));
    }
}
