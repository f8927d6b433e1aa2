/*
 * Runs the command-line tool as a child process on Keras HDF5 models written into a per-test
 * temporary directory. The generated C is then compiled with a generated runner, and the printed
 * output is compared with hand-computed or reference values. Run launches the tool through dotnet,
 * CompileAndRun builds a model and feeds it one input line, and Execute collects the exit code and
 * the text of both output streams; every relative path resolves against the temporary directory.
 * The quantization tests first build with -cs, whose runner writes a bounds file when given
 * --output-bounds, and then pass that file back with -q. Other tests check listings, extra outputs
 * and error messages.
 */
using System.Diagnostics;
using System.Globalization;

namespace Natrix.Tests;

/// <summary>
/// Runs the model-to-C program as the user does, on small Keras models written to a temporary
/// directory, and compiles its output with gcc.
/// </summary>
public sealed class CommandLineTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("natrix").FullName;
    /// <summary>
    /// Null inherits the test process's environment. Otherwise Run sets LC_ALL of each tool process
    /// to this locale; compiler and model runs are not affected.
    /// </summary>
    private string _locale;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void WritesCAndHeaderThatCompileAndCompute()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");
        KerasH5.WriteConv1D(Path.Combine(_dir, "conv1d.h5"));

        // -oc and -oh name the generated C source and header; CompileAndRun later builds these
        // files under the same base name.
        Assert.Equal(0, Run("-oc", "dense.c", "-oh", "dense.h", "dense.h5").code);
        Assert.Equal(0, Run("-oc", "conv1d.c", "-oh", "conv1d.h", "conv1d.h5").code);

        Assert.Equal("0.1,0.8,2.3", CompileAndRun("dense", "1,2,3,4"));
        Assert.Equal("1,0,1,0,1,0,1,0,1,0,1,0", CompileAndRun("conv1d", string.Join(",", Enumerable.Repeat("-1", 16))));
    }

    [Theory]
    [InlineData(null)]
    // Under a locale whose decimal separator is a comma, the header's quantization scale keeps its point.
    [InlineData("de_DE.UTF-8")]
    public void QuantizesWithBoundsFileCollectedByTheRunner(string locale)
    {
        _locale = locale;
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");
        // The -cs build's runner, given --output-bounds, collects model.b on this input, and its
        // float result must still match.
        Assert.Equal(0, Run("-cs", "-oc", "stats.c", "-oh", "stats.h", "dense.h5").code);
        Assert.Equal("0.1,0.8,2.3", CompileAndRun("stats", "1,2,3,4", "--output-bounds", "model.b"));

        // -q model.b quantizes with the collected bounds; the listing printed with -la shows the
        // input as qd16.
        var (code, output) = Run("-q", "model.b", "-la", "-oc", "dense.c", "-oh", "dense.h", "dense.h5");

        Assert.Equal(0, code);
        Assert.Contains("Input shape          [4] qd16", output);
        Assert.Contains("#define IMAI_DATA_IN_IS_QUANTIZED (1)", File.ReadAllText(Path.Combine(_dir, "dense.h")));
        // The output is parsed with the invariant culture and compared within 0.01, the error
        // allowed after quantization.
        var values = CompileAndRun("dense", "1,2,3,4").Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(new[] { 0.1, 0.8, 2.3 }, values, (a, b) => Math.Abs(a - b) < 0.01);
    }

    [Theory]
    [InlineData(16, false)]
    [InlineData(8, false)]
    [InlineData(8, true)]
    public void QuantizesFunctionalConv1DClassifierWithNormalizationPoolingAndFlatten(int bits, bool hybrid)
    {
        // Sizes follow the layer shapes. 24 = kernel size 3 × 2 channels × 4 filters. 48 = 16 × 3,
        // because the valid convolution leaves 10 - 3 + 1 = 8 steps, pooling by 2 leaves 4, and
        // flattening 4 steps of 4 filters gives 16.
        float[] kernel = KerasH5.Values(24, 1), bias = KerasH5.Values(4, 2), gamma = KerasH5.Values(4, 3), beta = KerasH5.Values(4, 4);
        float[] mean = KerasH5.Values(4, 5), variance = KerasH5.Values(4, 6).Select(x => x + 1).ToArray(), dense = KerasH5.Values(48, 7), denseBias = KerasH5.Values(3, 8);
        KerasH5.Write(Path.Combine(_dir, "classifier.h5"),
            KerasH5.ModelConfig(true,
                ("InputLayer", "input_1", "\"batch_input_shape\": [null, 10, 2]"),
                ("Conv1D", "conv1d", "\"filters\": 4, \"kernel_size\": [3], \"strides\": [1], \"padding\": \"valid\", \"dilation_rate\": [1], \"activation\": \"relu\""),
                ("BatchNormalization", "batch_normalization", "\"axis\": -1, \"epsilon\": 0.001"),
                ("MaxPooling1D", "max_pooling1d", "\"pool_size\": [2], \"strides\": [2], \"padding\": \"valid\""),
                ("Dropout", "dropout", "\"rate\": 0.1"),
                ("Flatten", "flatten", ""),
                ("Dense", "dense", "\"units\": 3, \"activation\": \"softmax\"")),
            null,
            ("conv1d", "kernel", [3, 2, 4], kernel), ("conv1d", "bias", [4], bias),
            ("batch_normalization", "gamma", [4], gamma), ("batch_normalization", "beta", [4], beta),
            ("batch_normalization", "moving_mean", [4], mean), ("batch_normalization", "moving_variance", [4], variance),
            ("dense", "kernel", [16, 3], dense), ("dense", "bias", [3], denseBias));
        var input = KerasH5.Values(20, 9);
        // The reference runs the Conv1D as a Conv2D of 10 rows by 1 column with a 3 × 1 kernel.
        // Dropout and Flatten have no reference step, because the reference array is already flat.
        var x = KerasReference.BatchNormalization(KerasReference.Relu(KerasReference.Conv2D(input, 10, 1, kernel, 3, 1, bias)), gamma, beta, mean, variance);
        // Max pooling over the 8 rows in pairs leaves 4 rows before the Dense and the softmax.
        var expected = KerasReference.Softmax(KerasReference.Dense(KerasReference.Pool(x, 8, 1, 2, 1, Enumerable.Max), dense, denseBias));

        Assert.Equal(0, Run("-cs", "-oc", "stats.c", "-oh", "stats.h", "classifier.h5").code);
        // While it writes model.b, the float statistics build must match the reference within
        // 1e-5.
        AssertClose(expected, CompileAndRun("stats", string.Join(",", input), "--output-bounds", "model.b"), 1e-5);
        // Rows of name, min, max, bits and saturated give the width.
        var bounds = Path.Combine(_dir, "model.b");
        // Lines starting with # are header rows and get the two column names. Every other row gets
        // the same width and True, so all bounds share one bit count.
        File.WriteAllLines(bounds, File.ReadAllLines(bounds).Select(x => x.StartsWith('#') ? x + ",bits,saturated" : $"{x},{bits},True"));
        // --hybrid is spread into the arguments only for the hybrid case.
        var (code, output) = Run([.. hybrid ? ["--hybrid"] : Array.Empty<string>(), "-q", "model.b", "-oc", "classifier.c", "-oh", "classifier.h", "classifier.h5"]);

        // The tool's output becomes the failure message. One step is 1 / 255 ≈ 0.0039 at 8 bits
        // and 1 / 65535 ≈ 1.5e-5 at 16 bits.
        Assert.True(code == 0, output);
        // Within one step of the softmax's [0, 1] at that width.
        AssertClose(expected, CompileAndRun("classifier", string.Join(",", input)), 1.0 / ((1 << bits) - 1));
    }

    [Fact]
    public void CompilesLstmAndGruClassifiers()
    {
        // The arrays are sized for the four LSTM gates with 2 inputs and 3 units: 24 = 2 × 12 and
        // 36 = 3 × 12. The bias has 18 values to cover the GRU's 2 × 9.
        float[] kernel = KerasH5.Values(24, 1), recurrent = KerasH5.Values(36, 2), bias = KerasH5.Values(18, 3), dense = KerasH5.Values(6, 4), denseBias = KerasH5.Values(2, 5);
        var input = KerasH5.Values(10, 6);
        // Each model takes leading slices: the LSTM uses 24, 36 and 12 values, the GRU 18, 27 and
        // 3 × 3 × 2 = 18.
        foreach (var (layer, gates, biasShape) in new[] { ("LSTM", 4, new[] { 12 }), ("GRU", 3, new[] { 2, 9 }) })
        {
            // A GRU (reset_after) has a row of input biases and a row of recurrent biases.
            float[] layerKernel = kernel[..(6 * gates)], layerRecurrent = recurrent[..(9 * gates)], layerBias = bias[..(3 * gates * biasShape.Length)];
            KerasH5.Write(Path.Combine(_dir, layer + ".h5"),
                KerasH5.ModelConfig(false,
                    (layer, "recurrent", "\"units\": 3, \"activation\": \"tanh\", \"recurrent_activation\": \"sigmoid\", \"return_sequences\": false, \"reset_after\": true, \"batch_input_shape\": [null, 5, 2]"),
                    ("Dense", "dense", "\"units\": 2, \"activation\": \"softmax\"")),
                null,
                ("recurrent", "kernel", [2, 3 * gates], layerKernel), ("recurrent", "recurrent_kernel", [3, 3 * gates], layerRecurrent),
                ("recurrent", "bias", biasShape, layerBias), ("dense", "kernel", [3, 2], dense), ("dense", "bias", [2], denseBias));
            // The reference runs 5 steps of 3 units and switches to GRU equations when the layer
            // is GRU. Since return_sequences is false, only the final state feeds the Dense.
            var expected = KerasReference.Softmax(KerasReference.Dense(KerasReference.Recurrent(input, 5, layerKernel, layerRecurrent, layerBias, 3, layer == "GRU"), dense, denseBias));

            Assert.Equal(0, Run("-oc", layer + ".c", "-oh", layer + ".h", layer + ".h5").code);
            AssertClose(expected, CompileAndRun(layer, string.Join(",", input)), 1e-5);
        }
    }

    [Fact]
    public void CompilesOneStepGruBeforeDense()
    {
        // One step of 2 inputs and 3 units, with 9 = 3 units × 3 gates, so the kernel has 2 × 9 =
        // 18 values, the recurrent kernel 3 × 9 = 27 and the bias 2 × 9 = 18.
        float[] kernel = KerasH5.Values(18, 1), recurrent = KerasH5.Values(27, 2), bias = KerasH5.Values(18, 3), dense = KerasH5.Values(6, 4), denseBias = KerasH5.Values(2, 5);
        KerasH5.Write(Path.Combine(_dir, "gru.h5"),
            KerasH5.ModelConfig(false,
                ("GRU", "recurrent", "\"units\": 3, \"activation\": \"tanh\", \"recurrent_activation\": \"sigmoid\", \"return_sequences\": false, \"reset_after\": true, \"batch_input_shape\": [null, 1, 2]"),
                ("Dense", "dense", "\"units\": 2, \"activation\": \"softmax\"")),
            null,
            ("recurrent", "kernel", [2, 9], kernel), ("recurrent", "recurrent_kernel", [3, 9], recurrent),
            ("recurrent", "bias", [2, 9], bias), ("dense", "kernel", [3, 2], dense), ("dense", "bias", [2], denseBias));
        var input = KerasH5.Values(2, 6);
        var expected = KerasReference.Softmax(KerasReference.Dense(KerasReference.Recurrent(input, 1, kernel, recurrent, bias, 3, true), dense, denseBias));

        // The loop of a single step is inlined where it stood, before the Dense that reads its output.
        Assert.Equal(0, Run("-oc", "gru.c", "-oh", "gru.h", "gru.h5").code);
        AssertClose(expected, CompileAndRun("gru", string.Join(",", input)), 1e-5);
    }

    [Fact]
    public void CompilesConvolution2DWithPooling()
    {
        // 36 = kernel 3 × 2 × 2 input channels × 3 filters. The Dense reads the 3 averaged
        // channels, so its kernel has 3 × 2 = 6 values.
        float[] kernel = KerasH5.Values(36, 1), bias = KerasH5.Values(3, 2), dense = KerasH5.Values(6, 3), denseBias = KerasH5.Values(2, 4);
        KerasH5.Write(Path.Combine(_dir, "conv2d.h5"),
            KerasH5.ModelConfig(false,
                ("Conv2D", "conv2d", "\"filters\": 3, \"kernel_size\": [3, 2], \"strides\": [1, 1], \"padding\": \"valid\", \"activation\": \"relu\", \"batch_input_shape\": [null, 6, 5, 2]"),
                ("MaxPooling2D", "max_pooling2d", "\"pool_size\": [2, 2], \"strides\": [2, 2], \"padding\": \"valid\""),
                ("GlobalAveragePooling2D", "global_average_pooling2d", ""),
                ("Dense", "dense", "\"units\": 2, \"activation\": \"softmax\"")),
            null,
            ("conv2d", "kernel", [3, 2, 2, 3], kernel), ("conv2d", "bias", [3], bias), ("dense", "kernel", [3, 2], dense), ("dense", "bias", [2], denseBias));
        var input = KerasH5.Values(60, 5);
        // The valid 3 × 2 convolution turns 6 × 5 into 4 × 4, and max pooling 2 × 2 with stride 2
        // leaves 2 × 2. The global average is then a 2 × 2 average pool down to one value per
        // filter.
        var x = KerasReference.Pool(KerasReference.Relu(KerasReference.Conv2D(input, 6, 5, kernel, 3, 2, bias)), 4, 4, 2, 2, Enumerable.Max);
        var expected = KerasReference.Softmax(KerasReference.Dense(KerasReference.Pool(x, 2, 2, 2, 2, Enumerable.Average), dense, denseBias));

        Assert.Equal(0, Run("-oc", "conv2d.c", "-oh", "conv2d.h", "conv2d.h5").code);
        AssertClose(expected, CompileAndRun("conv2d", string.Join(",", input)), 1e-5);
    }

    [Fact]
    public void CompilesDilatedConvolution2DAndSeparableConvolution2DWithoutBias()
    {
        float[] kernel = KerasH5.Values(4, 1), bias = KerasH5.Values(1, 2), depthwise = KerasH5.Values(9, 3), pointwise = KerasH5.Values(2, 4);
        KerasH5.Write(Path.Combine(_dir, "dilated.h5"),
            KerasH5.ModelConfig(false,
                ("Conv2D", "conv2d", "\"filters\": 1, \"kernel_size\": [2, 2], \"strides\": [1, 1], \"padding\": \"valid\", \"dilation_rate\": [2, 2], \"activation\": \"linear\", \"batch_input_shape\": [null, 6, 5, 1]"),
                ("SeparableConv2D", "separable", "\"filters\": 2, \"kernel_size\": [3, 2], \"strides\": [1, 1], \"padding\": \"valid\", \"depth_multiplier\": 1, \"activation\": \"linear\", \"use_bias\": false")),
            null,
            ("conv2d", "kernel", [2, 2, 1, 1], kernel), ("conv2d", "bias", [1], bias),
            ("separable", "depthwise_kernel", [3, 2, 1, 1], depthwise), ("separable", "pointwise_kernel", [1, 1, 1, 2], pointwise));
        var input = KerasH5.Values(30, 5);
        // Over one channel the separable convolution is a Conv2D whose kernel is depthwise times pointwise.
        var separable = depthwise.SelectMany(d => pointwise.Select(p => d * p)).ToArray();
        // The 2 × 2 kernel with dilation 2 spans 3 × 3, so 6 × 5 becomes 4 × 3. The separable
        // stage then gets a zero bias for its two filters, because use_bias is false.
        var expected = KerasReference.Conv2D(KerasReference.Conv2D(input, 6, 5, kernel, 2, 2, bias, 2), 4, 3, separable, 3, 2, new float[2]);

        Assert.Equal(0, Run("-oc", "dilated.c", "-oh", "dilated.h", "dilated.h5").code);
        AssertClose(expected, CompileAndRun("dilated", string.Join(",", input)), 1e-5);
    }

    [Fact]
    public void WritesRunnerPythonBindingsAndXml()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "tanh", modelXml: true);

        // --out-runner, -opy and -ox write the runner source, the Python bindings and the model
        // XML; only a few marker lines of each are checked.
        var (code, output) = Run("--out-runner", "runner.c", "-opy", "dense.py", "-ox", "dense.xml", "dense.h5");

        Assert.Equal(0, code);
        Assert.Contains("IMAI_compute(input, output);", File.ReadAllText(Path.Combine(_dir, "runner.c")));
        var python = File.ReadAllText(Path.Combine(_dir, "dense.py"));
        Assert.Contains("class Dense:", python);
        Assert.Contains("self._lib.IMAI_compute(", python);
        Assert.Contains("<Model name=\"dense_model\">", File.ReadAllText(Path.Combine(_dir, "dense.xml")));
    }

    [Fact]
    public void CompilesPreprocessorsOfMathSignalAndQueueUnits()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "math.h5"), "relu", true, """
            <Preprocessor intype="f32" inshape="4">
              <Unit id="Core.Math.Clip"><Argument param="min" type="float">-1</Argument><Argument param="max" type="float">2</Argument></Unit>
              <Unit id="Core.Math.Scale"><Argument param="A" type="float">2</Argument></Unit>
              <Unit id="Core.Math.AddI"><Argument param="A" type="float">1</Argument></Unit>
              <Unit id="Core.Math.SubIR"><Argument param="A" type="float">10</Argument></Unit>
              <Unit id="Core.Math.Pow"><Argument param="exponent" type="float">2</Argument></Unit>
              <Unit id="Core.Math.Log"><Argument param="base" type="float">10</Argument></Unit>
            </Preprocessor>
            """);
        KerasH5.WriteDense(Path.Combine(_dir, "signal.h5"), "relu", true, """
            <Preprocessor intype="f32" inshape="8">
              <Unit id="Core.Math.Hamming"><Argument param="sym" type="bool">false</Argument></Unit>
              <Unit id="Core.Math.Fft.Dct"><Argument param="axis" type="int">0</Argument><Argument param="output_count" type="int">3</Argument></Unit>
              <Unit id="Core.Math.Pow"><Argument param="exponent" type="float">2</Argument></Unit>
              <Unit id="Core.Signal.PowToDb"><Argument param="ref" type="double">2</Argument><Argument param="amin" type="double">1e-6</Argument><Argument param="topdb" type="double">9</Argument></Unit>
            </Preprocessor>
            """);
        // Two values per frame over seven frames. The windows over frames 0–2, 2–4 and 4–6 reduce
        // to 5,4, then 7,9, then 10,9.
        KerasH5.WriteDense(Path.Combine(_dir, "window.h5"), "relu", true, """
            <Preprocessor intype="f32" inshape="2">
              <Unit id="Core.Queues.SlidingWindow"><Argument param="window_shape" type="shape">3,2</Argument><Argument param="stride" type="int">2</Argument><Argument param="buffer_multiplier" type="double">1</Argument></Unit>
              <Unit id="Core.Math.Max"><Argument param="axis" type="int">1</Argument></Unit>
            </Preprocessor>
            """);
        // The models are built with --no-net, and the expected values below are computed from the
        // preprocessor units alone.
        foreach (var model in new[] { "math", "signal", "window" })
            Assert.Equal(0, Run("--no-net", "-oc", model + ".c", "-oh", model + ".h", model + ".h5").code);

        double[] input = [-3, 0.5, 1, 5];
        // For -3: clip to -1, scale to -2, add 1 to get -1, subtract from 10 to get 11, square to
        // 121, log10 ≈ 2.08.
        var math = input.Select(x => Math.Log10(Math.Pow(10 - (1 + 2 * Math.Clamp(x, -1, 2)), 2)));
        Assert.Equal(math, Values(CompileAndRun("math", string.Join(",", input))), (a, b) => Math.Abs(a - b) < 1e-4);

        // Periodic Hamming window, orthonormal DCT-II, power, then dB against 2 within 9 dB of the largest.
        var signal = Enumerable.Range(0, 8).Select(t => (t % 3 - 1.0) * (0.54 - 0.46 * Math.Cos(2 * Math.PI * t / 8))).ToArray();
        // The input -1, 0, 1 repeating is t % 3 - 1. Only the first 3 DCT coefficients are kept,
        // scaled by √(1/8) for k = 0 and by √(2/8) otherwise.
        var power = Enumerable.Range(0, 3).Select(k => Math.Pow(signal.Select((v, t) => v * Math.Cos(Math.PI * k * (2 * t + 1) / 16)).Sum() * Math.Sqrt((k == 0 ? 1.0 : 2.0) / 8), 2));
        // The power is floored at amin 1e-6 and divided by ref 2 before taking 10 · log10.
        var decibels = power.Select(p => 10 * Math.Log10(Math.Max(p, 1e-6) / 2)).ToArray();
        // topdb 9 raises every value to at least 9 dB below the largest.
        Assert.Equal(decibels.Select(d => Math.Max(d, decibels.Max() - 9)), Values(CompileAndRun("signal", "-1,0,1,-1,0,1,-1,0")), (a, b) => Math.Abs(a - b) < 1e-3);

        // Windows of 3 frames of 2 values every 2 frames, each reduced to its maximum per column.
        Assert.Equal("5,4\n7,9\n10,9", CompileAndRun("window", "1,2, 3,4, 5,0, 7,8, 0,9, 10,1, 2,2").ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ListsApiMemoryLayersAndLibrary()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");

        // The four list flags together print the library units, the API description, the shapes,
        // the layer table and the memory use; only marker lines are checked.
        var (code, output) = Run("-la", "-lm", "-ly", "-ll", "dense.h5");

        Assert.Equal(0, code);
        Assert.Contains("(Layers) Conv1D (TensorFlow: Conv1D)", output);
        Assert.Contains("C Function API without timestamps tracking", output);
        Assert.Contains(" Output shape         [3] f32", output);
        Assert.Contains(" Dense                               [3]             float      compute", output);
        Assert.Contains(" Readonly  60 bytes (Flash)", output);
    }

    [Fact]
    public void ReportsMissingModelMissingFileUnknownOptionInvalidModelAndDenseOnTwoDimensions()
    {
        // A text file with an .h5 name is not a valid model.
        File.WriteAllText(Path.Combine(_dir, "notes.h5"), "not a model");
        // A Dense on a 4 × 5 input, which the tool rejects.
        KerasH5.Write(Path.Combine(_dir, "dense2d.h5"), KerasH5.ModelConfig(false, ("Dense", "dense", "\"units\": 3, \"batch_input_shape\": [null, 4, 5]")), null,
            ("dense", "kernel", [5, 3], KerasH5.Values(15, 1)), ("dense", "bias", [3], KerasH5.Values(3, 2)));

        // Without a model file the tool prints its usage text.
        Assert.Contains("Usage:", Run("-oc", "x.c").output);
        Assert.Contains("error: File not found " + Path.Combine(_dir, "missing.h5"), Run("missing.h5").output);
        // An unknown option is taken as the model path and reported as a missing file.
        Assert.Contains("error: File not found " + Path.Combine(_dir, "--bogus"), Run("--bogus").output);
        var (code, output) = Run("-oc", "x.c", "notes.h5");
        Assert.Equal(1, code);
        Assert.Contains("### Error:", output);
        // A failed run exits with 1 and leaves no output file behind.
        Assert.False(File.Exists(Path.Combine(_dir, "x.c")));
        (code, output) = Run("-oc", "dense2d.c", "dense2d.h5");
        Assert.Equal(1, code);
        Assert.Contains("Unsupported input shape [4,5]. Only a 1-D input is supported", output);
    }

    private static double[] Values(string line) => line.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// Parses the comma-separated output and compares it with the expected values element by
    /// element, within an absolute tolerance.
    /// </summary>
    private static void AssertClose(float[] expected, string output, double tolerance) =>
        Assert.Equal(expected.Select(x => (double)x), Values(output), (a, b) => Math.Abs(a - b) < tolerance);

    /// <summary>
    /// Starts the tool's assembly through dotnet in the temporary directory and returns its exit
    /// code, with standard output followed by standard error.
    /// </summary>
    private (int code, string output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(Drarelix.Natrix.CommandLine.Program).Assembly.Location);
        args.ToList().ForEach(start.ArgumentList.Add);
        if (_locale != null)
        {
            start.Environment["LC_ALL"] = _locale;
        }
        return Execute(start, null);
    }

    /// <summary>Builds the model with the generated runner and feeds it one input line.</summary>
    private string CompileAndRun(string model, string input, params string[] args)
    {
        // The runner is generated once per test directory and reused by every later build.
        if (!File.Exists(Path.Combine(_dir, "runner.c")))
        {
            Assert.Equal(0, Run("--out-runner", "runner.c").code);
        }

        // The escaped quotes make MODEL_HEADER expand to a quoted file name such as "dense.h"; -lm
        // links the math library.
        var gcc = new ProcessStartInfo("gcc", $"-O2 -DMODEL_HEADER=\"\\\"{model}.h\\\"\" runner.c {model}.c -lm -o {model}")
        {
            WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true
        };
        var (code, output) = Execute(gcc, null);
        // A failed compile shows the compiler output.
        Assert.True(code == 0, output);
        // The built executable runs with any extra arguments, such as --output-bounds model.b, and
        // reads the input on standard input.
        var run = new ProcessStartInfo(Path.Combine(_dir, model)) { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        args.ToList().ForEach(run.ArgumentList.Add);
        return Execute(run, input).output.Trim();
    }

    /// <summary>
    /// Writes the input line, if any, and closes standard input so the program sees the end of its
    /// input. Standard error is read asynchronously while standard output is read to the end, so
    /// neither pipe can fill up and block the child. The returned text is all of stdout followed by
    /// all of stderr.
    /// </summary>
    private static (int code, string output) Execute(ProcessStartInfo start, string input)
    {
        using var process = Process.Start(start)!;
        if (input != null)
        {
            process.StandardInput.WriteLine(input);
            process.StandardInput.Close();
        }
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output + error.Result);
    }
}
