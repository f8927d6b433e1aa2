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

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void WritesCAndHeaderThatCompileAndCompute()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");
        KerasH5.WriteConv1D(Path.Combine(_dir, "conv1d.h5"));

        Assert.Equal(0, Run("-oc", "dense.c", "-oh", "dense.h", "dense.h5").code);
        Assert.Equal(0, Run("-oc", "conv1d.c", "-oh", "conv1d.h", "conv1d.h5").code);

        Assert.Equal("0.1,0.8,2.3", CompileAndRun("dense", "1,2,3,4"));
        Assert.Equal("1,0,1,0,1,0,1,0,1,0,1,0", CompileAndRun("conv1d", string.Join(",", Enumerable.Repeat("-1", 16))));
    }

    [Fact]
    public void QuantizesWithBoundsFileCollectedByTheRunner()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");
        Assert.Equal(0, Run("-cs", "-oc", "stats.c", "-oh", "stats.h", "dense.h5").code);
        Assert.Equal("0.1,0.8,2.3", CompileAndRun("stats", "1,2,3,4", "--output-bounds", "model.b"));

        var (code, output) = Run("-q", "model.b", "-la", "-oc", "dense.c", "-oh", "dense.h", "dense.h5");

        Assert.Equal(0, code);
        Assert.Contains("Input shape          [4] qd16", output);
        Assert.Contains("#define IMAI_DATA_IN_IS_QUANTIZED (1)", File.ReadAllText(Path.Combine(_dir, "dense.h")));
        var values = CompileAndRun("dense", "1,2,3,4").Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(new[] { 0.1, 0.8, 2.3 }, values, (a, b) => Math.Abs(a - b) < 0.01);
    }

    [Fact]
    public void WritesRunnerPythonBindingsAndXml()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "tanh", modelXml: true);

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
        KerasH5.WriteDense(Path.Combine(_dir, "window.h5"), "relu", true, """
            <Preprocessor intype="f32" inshape="2">
              <Unit id="Core.Queues.SlidingWindow"><Argument param="window_shape" type="shape">3,2</Argument><Argument param="stride" type="int">2</Argument><Argument param="buffer_multiplier" type="double">1</Argument></Unit>
              <Unit id="Core.Math.Max"><Argument param="axis" type="int">1</Argument></Unit>
            </Preprocessor>
            """);
        foreach (var model in new[] { "math", "signal", "window" })
            Assert.Equal(0, Run("--no-net", "-oc", model + ".c", "-oh", model + ".h", model + ".h5").code);

        double[] input = [-3, 0.5, 1, 5];
        var math = input.Select(x => Math.Log10(Math.Pow(10 - (1 + 2 * Math.Clamp(x, -1, 2)), 2)));
        Assert.Equal(math, Values(CompileAndRun("math", string.Join(",", input))), (a, b) => Math.Abs(a - b) < 1e-4);

        // Periodic Hamming window, orthonormal DCT-II, power, then dB against 2 within 9 dB of the largest.
        var signal = Enumerable.Range(0, 8).Select(t => (t % 3 - 1.0) * (0.54 - 0.46 * Math.Cos(2 * Math.PI * t / 8))).ToArray();
        var power = Enumerable.Range(0, 3).Select(k => Math.Pow(signal.Select((v, t) => v * Math.Cos(Math.PI * k * (2 * t + 1) / 16)).Sum() * Math.Sqrt((k == 0 ? 1.0 : 2.0) / 8), 2));
        var decibels = power.Select(p => 10 * Math.Log10(Math.Max(p, 1e-6) / 2)).ToArray();
        Assert.Equal(decibels.Select(d => Math.Max(d, decibels.Max() - 9)), Values(CompileAndRun("signal", "-1,0,1,-1,0,1,-1,0")), (a, b) => Math.Abs(a - b) < 1e-3);

        // Windows of 3 frames of 2 values every 2 frames, each reduced to its maximum per column.
        Assert.Equal("5,4\n7,9\n10,9", CompileAndRun("window", "1,2, 3,4, 5,0, 7,8, 0,9, 10,1, 2,2").ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ListsApiMemoryLayersAndLibrary()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");

        var (code, output) = Run("-la", "-lm", "-ly", "-ll", "dense.h5");

        Assert.Equal(0, code);
        Assert.Contains("(Layers) Conv1D (TensorFlow: Conv1D)", output);
        Assert.Contains("C Function API without timestamps tracking", output);
        Assert.Contains(" Output shape         [3] f32", output);
        Assert.Contains(" Dense                               [3]             float      compute", output);
        Assert.Contains(" Readonly  60 bytes (Flash)", output);
    }

    [Fact]
    public void ReportsMissingModelMissingFileUnknownOptionAndInvalidModel()
    {
        File.WriteAllText(Path.Combine(_dir, "notes.h5"), "not a model");

        Assert.Contains("Usage:", Run("-oc", "x.c").output);
        Assert.Contains("error: File not found " + Path.Combine(_dir, "missing.h5"), Run("missing.h5").output);
        Assert.Contains("error: File not found " + Path.Combine(_dir, "--bogus"), Run("--bogus").output);
        var (code, output) = Run("-oc", "x.c", "notes.h5");
        Assert.Equal(1, code);
        Assert.Contains("### Error:", output);
        Assert.False(File.Exists(Path.Combine(_dir, "x.c")));
    }

    private static double[] Values(string line) => line.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

    private (int code, string output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(Drarelix.Natrix.CommandLine.Program).Assembly.Location);
        args.ToList().ForEach(start.ArgumentList.Add);
        return Execute(start, null);
    }

    /// <summary>Builds the model with the generated runner and feeds it one input line.</summary>
    private string CompileAndRun(string model, string input, params string[] args)
    {
        if (!File.Exists(Path.Combine(_dir, "runner.c")))
        {
            Assert.Equal(0, Run("--out-runner", "runner.c").code);
        }

        var gcc = new ProcessStartInfo("gcc", $"-O2 -DMODEL_HEADER=\"\\\"{model}.h\\\"\" runner.c {model}.c -lm -o {model}")
        {
            WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true
        };
        var (code, output) = Execute(gcc, null);
        Assert.True(code == 0, output);
        var run = new ProcessStartInfo(Path.Combine(_dir, model)) { WorkingDirectory = _dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        args.ToList().ForEach(run.ArgumentList.Add);
        return Execute(run, input).output.Trim();
    }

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
