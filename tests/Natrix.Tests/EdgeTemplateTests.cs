/*
 * Builds a Dense model's object graph directly through the factory and saves it with the edge
 * template together with a compare test. It then runs make to build and test the result. The test
 * passes when the model's output matches the expected data within the absolute error.
 */
using System.Diagnostics;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Middleware.Templates.Edge;

namespace Natrix.Tests;

/// <summary>The edge code of a model as the studio writes it, built and tested with make.</summary>
public sealed class EdgeTemplateTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("edge").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void CompareTestPassesWithinItsLimitAndFailsOutside()
    {
        KerasH5.WriteDense(Path.Combine(_dir, "dense.h5"), "relu");
        File.WriteAllLines(Path.Combine(_dir, "in.data"), ["Time (seconds),a,b,c,d", "0,1,2,3,4"]);
        // One input row of 1, 2, 3, 4 at time 0, and the three outputs expected for it.
        File.WriteAllLines(Path.Combine(_dir, "expected.data"), ["Time (seconds),0,1,2", "0,0.1,0.8,2.3"]);

        Assert.Equal(0, Make(1e-5));
        File.WriteAllLines(Path.Combine(_dir, "expected.data"), ["Time (seconds),0,1,2", "0,0.1,0.8,2.4"]);
        // 2.4 differs from the computed 2.3 by 0.1, far above 1e-5, so make must fail.
        Assert.NotEqual(0, Make(1e-5));
    }

    private int Make(double absError)
    {
        var factory = new ObjectFileFactory(new Drarelix.Natrix.Middleware.ResourceManager(true), false);
        using (var tf = TensorFlowFile.OpenH5File(Path.Combine(_dir, "dense.h5")))
        {
            // The input pipe named "data" takes the file's input shape and type. Each parsed
            // layer's function is then called, in file order, on the output scope.
            factory.CreatePipe(tf.InputShape, tf.InputType, "data");
            foreach (var layer in tf.ParseLayers(factory.Resources.UnitLibrary))
            {
                factory.OutputScope.CallFunction(layer.Unit.Function, layer.Unit.Parameters, layer.Unit.Contracts, layer.Arguments);
            }
        }

        var test = new CModelCompareTest("in.data", "expected.data", Path.Combine(_dir, "in.data"), TestFileFormat.BrirotraDataFile,
            expectedFileAbsolutePath: Path.Combine(_dir, "expected.data"), expectedFileFormat: TestFileFormat.BrirotraDataFile, absError: absError);
        new EdgeTemplate().Save(_dir, factory, "model", new COptions { ExternalPrefix = "model" }, test, pythonBindings: true);
        using var make = Process.Start(new ProcessStartInfo("make", "test python") { WorkingDirectory = _dir, RedirectStandardOutput = true })!;
        // Reading stdout to the end before waiting keeps make from blocking on a full pipe. The
        // exit code of the test and python targets decides the result.
        make.StandardOutput.ReadToEnd();
        make.WaitForExit();
        return make.ExitCode;
    }
}
