/*
 * Drives the graph app end to end. Each test edits unit XML in its own temporary copy of the demo
 * project and sends messages. It then polls state, issued commands and raised events until the job
 * ends or an error dialog appears. Generated C is checked by building it with gcc or make and
 * running it, and the printed numbers are compared with values worked out by hand or in C#. One
 * test hands the app a board service that records the options it is configured with.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.HardwareDevices.Boards;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using GalnoZo.Embryo.Entities;
using Natrix.Tests;
using Units.Tests;

namespace ViperServices.Tests;

/// <summary>The jobs of the graph app's services, each run through 069's CommandHandler.</summary>
public class GraphAppTests
{
    [Fact]
    public void ProjectIsLoadedValidatedGeneratedAndCompiledWithGcc()
    {
        // Open returns once a link result or an error dialog exists. The next assert tells these
        // two outcomes apart.
        using var app = new GraphApp().Open();
        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        // Only the main unit's context is checked here, keyed with null as the second part of
        // LinkedNodePath.
        Assert.Empty(app.Project.LinkResults!.Contexts[new LinkedNodePath(new UnitId("Demo.Main"), null)].Errors.Entities);

        app.Send(new Message.ExecuteGraph());
        // Waiting for either a session or an error makes a failure show up at once, instead of as
        // WaitFor's 60 s timeout.
        app.WaitFor(a => a.State.Documents.Entities.Values.OfType<Document.ViperSession>().Any() || a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        var session = Assert.Single(app.State.Documents.Entities.Values.OfType<Document.ViperSession>());
        // The session's local server path is the built executable. Its C source sits beside it
        // under the same name plus ".c".
        var server = session.SessionInfo.LocalServerFilePath!.Value.Path;
        Assert.True(File.Exists(server));
        // The demo graph scales 4 values by 2, the same values FixedPointGraph replaces. So the
        // generated call must carry 4 and 2.
        Assert.Contains("scale_f32(data_in, data_out, 4, 2);", File.ReadAllText(server + ".c"));
    }

    [Fact]
    public void AFixedPointGraphIsCompiledWithGccAndMake()
    {
        // Each half builds a new app and so a fresh copy of the edited demo. The local run and the
        // remote save do not share state.
        using (var app = FixedPointGraph().Open())
        {
            app.Send(new Message.ExecuteGraph());
            app.WaitFor(a => a.State.Documents.Entities.Values.OfType<Document.ViperSession>().Any() || a.Events.OfType<Event.ShowErrorDialogRequested>().Any());
            Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        }
        using (var app = FixedPointGraph().Open())
        {
            var zip = Path.Combine(app.Directory, "server.zip");
            // Both messages are dispatched in this order. The second one carries the zip path to
            // write.
            app.Send(new Message.ExecuteGraphRemote(), new Message.SaveServerInExecuteRemoteDialog(new FileSystemPath(zip)));
            // The command alone shows only that saving started. Waiting for the background tasks
            // to drain makes sure the zip is complete before it is extracted.
            app.WaitFor(a => a.Commands.OfType<Command.SaveRemoteServerAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);
            ZipFile.ExtractToDirectory(zip, app.Directory + "/server");
            // make runs in the extracted folder. Its combined output must contain no compiler
            // "error:" line, and it must leave an executable named server.
            Assert.DoesNotContain("error:", Run("make", "", app.Directory + "/server"));
            Assert.True(File.Exists(app.Directory + "/server/server"));
        }
    }

    /// <summary>The demo with input float[5] -> Scale(A=0.25) -> Quantize(q15) -> Dequantize -> output.</summary>
    private static GraphApp FixedPointGraph()
    {
        // Main.imunit is edited before Open, so the project loads the changed graph.
        var app = new GraphApp();
        var main = Path.Combine(app.Directory, "Main.imunit");
        // The shape [4] becomes [5] and Scale's 2 becomes 0.25. The output node is fed by node_4
        // instead of node_1, and two nodes and two connections route node_1 through node_3 to
        // node_4. Each Replace changes nothing if its exact text is not in the file.
        File.WriteAllText(main, File.ReadAllText(main).Replace("[4]", "[5]").Replace(">2<", ">0.25<")
            .Replace("""<Source node="node_1" param="output" />""", """<Source node="node_4" param="output" />""")
            .Replace("</Nodes>", """
                <UnitNode id="node_3" x="200" y="100" enabled="true" unit="Drarelix.Units.Math.Quantize" />
                <UnitNode id="node_4" x="200" y="200" enabled="true" unit="Drarelix.Units.Math.Dequantize" />
                </Nodes>
                """)
            .Replace("</Connections>", """
                <Connection><Source node="node_1" param="output" /><Target node="node_3" param="input" /></Connection>
                <Connection><Source node="node_3" param="output" /><Target node="node_4" param="input" /></Connection>
                </Connections>
                """));
        return app;
    }

    [Fact]
    public void DroppedCsvWaveAndProjectFilesAreStreamedToTheirEndThroughTheGeneratedC()
    {
        // The time column is dropped, and each row's remaining values form one line. Rows (0, 1,
        // 2) and (0.01, 3, 4.5) give "1 2" and "3 4.5".
        Assert.Equal(["1 2", "3 4.5"], ReadThroughGeneratedC("track.csv", "Drarelix.Units.Io.CsvFileReader",
            path => File.WriteAllText(path, "Time (seconds),x,y\n0,1,2\n0.01,3,4.5\n")));
        // Two channels give two values per frame. Each expected value is the 16-bit sample over
        // 32768: 16384 gives 0.5, -16384 gives -0.5 and 8192 gives 0.25.
        Assert.Equal(["0 0.5", "-0.5 0.25"], ReadThroughGeneratedC("sound.wav", "Drarelix.Units.Io.WaveFileReader", path =>
        {
            using var writer = new NAudio.Wave.WaveFileWriter(path, new NAudio.Wave.WaveFormat(8000, 16, 2));
            writer.WriteSamples([0, 16384, -16384, 8192], 0, 4);
        }));
        // A data set of two sessions, each with a one-row CSV. The expected lines require both
        // files to be read, a before b.
        Assert.Equal(["1 2", "3 4"], ReadThroughGeneratedC("dataset.improj", "Drarelix.Units.Io.DatasetReader", path =>
        {
            File.WriteAllText(path, """
                <MiveLia><Database><DataSet id="train">
                  <Session name="a"><DataFile>a.csv</DataFile></Session><Session name="b"><DataFile>b.csv</DataFile></Session>
                </DataSet></Database></MiveLia>
                """);
            // The DataFile names are relative, so the CSVs go in the same directory as the project
            // file that names them.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(path)!, "a.csv"), "Time (seconds),x,y\n0,1,2\n");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(path)!, "b.csv"), "Time (seconds),x,y\n0,3,4\n");
        }));
    }

    [Fact]
    public void ADroppedTfLiteModelLinksAndItsCNeedsTheTensorFlowLiteRuntime()
    {
        using var app = new GraphApp();
        // The test helper's model is written beside the main unit. The Scale node becomes a
        // TfLiteModel node, and its A argument becomes a file_path pointing at that file.
        File.WriteAllBytes(Path.Combine(app.Directory, "model.tflite"), TfLiteFile.Model(null));
        File.WriteAllText(app.MainUnitFile.Path, File.ReadAllText(app.MainUnitFile.Path).Replace("Drarelix.Units.Math.Scale", "Drarelix.Units.TensorFlowLite.TfLiteModel")
            .Replace("""<DoubleArgument param="A">2</DoubleArgument>""", """<StringArgument param="file_path">model.tflite</StringArgument>"""));
        app.Open();
        // The graph must link with no errors in any context, so the only failure left is the one
        // in the C build.
        Assert.Empty(app.Project.LinkResults!.Contexts.Values.SelectMany(c => c.Errors.Entities));

        app.Send(new Message.ExecuteGraph());
        // A successful run is not expected, so only an error dialog ends the wait. Its message
        // must name the TensorFlow Lite C API header.
        app.WaitFor(a => a.Events.OfType<Event.ShowErrorDialogRequested>().Any());
        Assert.Contains("tensorflow/lite/c/c_api.h", app.Events.OfType<Event.ShowErrorDialogRequested>().Single().ErrorMessage);
    }

    [Fact]
    public void AConnectionToNoInputOfAnOutputNodeIsIgnoredByTheLink()
    {
        using var app = new GraphApp();
        Directory.CreateDirectory(Path.Combine(app.Directory, "Sub"));
        // In the Sub unit the output node gets a second connection, into a parameter named
        // enabled.
        File.WriteAllText(Path.Combine(app.Directory, "Sub", "Sub.imunit"), """
            <Drarelix version="2.0.0.0"><Compound unit="Demo.Sub"><Nodes>
            <TensorInputNode id="i" x="0" y="0" enabled="true" param="input" />
            <TensorOutputNode id="o" x="200" y="0" enabled="true" param="output" />
            </Nodes><Connections>
            <Connection><Source node="i" param="value" /><Target node="o" param="value" /></Connection>
            <Connection><Source node="i" param="value" /><Target node="o" param="enabled" /></Connection>
            </Connections></Compound></Drarelix>
            """);
        // Both output nodes also have a connection to an input they don't have.
        OpenGraph(app, """
            <ApiInputNode id="in" x="0" y="0" enabled="true"><Argument name="data_in" type="Float32" shape="[4]" frequency="100" description="Input" /></ApiInputNode>
            <UnitNode id="sub" x="200" y="0" enabled="true" unit="Demo.Sub" />
            <ApiOutputNode id="out" x="400" y="0" enabled="true"><Argument name="data_out" description="Output" /></ApiOutputNode>
            """, """
            <Connection><Source node="in" param="value" /><Target node="sub" param="input" /></Connection>
            <Connection><Source node="sub" param="output" /><Target node="out" param="value" /></Connection>
            <Connection><Source node="in" param="value" /><Target node="out" param="enabled" /></Connection>
            """);
    }

    [Fact]
    public void ADeviceNodesRealOptionIsSentToTheBoard()
    {
        // The recording service is handed to GraphApp, so every board call from the app reaches
        // it.
        var boards = new RecordingBoardService();
        using var app = new GraphApp(boards);
        // The board list is filled from the service only after RefreshBoards. The graph is opened
        // only once the single board is in state.
        app.Send(new Message.RefreshBoards());
        app.WaitFor(a => a.State.Hardware.Boards.Count == 1);
        // The board attribute is the record's Guid, and device 1 is the id of its only device. The
        // 1.5 argument fills the device's gain_3 parameter.
        OpenGraph(app, $"""
            <DeviceNode id="dev" x="0" y="0" enabled="true" board="{RecordingBoardService.Board.Id.Id}" device="1"><DoubleArgument param="gain_3">1.5</DoubleArgument></DeviceNode>
            """, "");

        // Options is replaced on each configure call, so this sees the options of the last
        // configuration only.
        Assert.Equal([new OptionValueFloat(3, 1.5f)], boards.Options);
    }

    /// <summary>A board with one device of a real option, gain_3, which records the options it is configured with.</summary>
    private sealed class RecordingBoardService : IBoardService
    {
        /// <summary>
        /// The one device has a single real input parameter, gain_3.
        /// </summary>
        private static readonly Device Device = new(new DeviceId(1), "Sensor", "", DeviceType.Unspecified,
            EntityCollection<ParameterId, InputParameter>.Empty.Add(new ParameterId("gain_3"), InputParameter.Real("gain_3", "Gain")));
        /// <summary>
        /// The board id is a new Guid for each test run, so it is read back from here when building
        /// the XML.
        /// </summary>
        public static readonly Board Board = new(new BoardId(Guid.NewGuid()), "Board", "", new(), new(), null, EntityCollection<DeviceId, Device>.Empty.Add(Device.Id, Device));

        /// <summary>
        /// Options starts empty, so it stays empty if no configure call happens.
        /// </summary>
        public IReadOnlyList<OptionValue> Options { get; private set; } = [];
        /// <summary>
        /// The add and remove accessors do nothing, so no board change is ever raised. Boards come
        /// only from GetAvailableBoards.
        /// </summary>
        public event EventHandler<BoardsConnectionsChangedEventArgs>? OnBoardsChanged { add { } remove { } }
        public bool LegacyDeviceNodeServiceEnabled => false;
        public IStaticBoardConfigurationService StaticBoardConfiguration => null!;
        public IEnumerable<Board> GetAvailableBoards() => [Board];
        public Task<DeviceState?> TryConfigureAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> options, TimeSpan timeout)
        {
            // The options are copied into a list, so the record does not depend on the caller's
            // sequence later on.
            Options = options.ToList();
            // Configuring always succeeds, with a device state that has no streams.
            return Task.FromResult<DeviceState?>(new DeviceState(deviceId, default, "", ImmutableList<DeviceStream>.Empty));
        }
        /// <summary>
        /// These two methods, reset and connect, throw if the app ever calls them.
        /// </summary>
        public Task<bool> ResetBoardAsync(BoardId boardId, TimeSpan timeout) => throw new NotSupportedException();
        public Task<IDeviceConnection> ConnectDeviceAsync(BoardId boardId, string boardName, DeviceId deviceId, IEnumerable<OptionValue> configurations, TimeSpan timeout) => throw new NotSupportedException();
        public void Dispose() { }
    }

    /// <summary>
    /// Writes a file beside the main unit, makes it the file_path of a reader node (as 062's
    /// DropHandler does for a dropped file) that feeds a print node, and pre-processes the graph:
    /// its server prints the values of each step until the stream ends.
    /// </summary>
    private static IEnumerable<string> ReadThroughGeneratedC(string fileName, string unitId, Action<string> writeFile)
    {
        // Each reader gets its own app and temporary directory.
        using var app = new GraphApp();
        // The input file is written before the graph is opened, so it exists when the reader
        // node's file_path is linked.
        writeFile(Path.Combine(app.Directory, fileName));
        OpenGraph(app, $$"""
            <UnitNode id="node_1" x="0" y="0" enabled="true" unit="{{unitId}}"><StringArgument param="file_path">{{fileName}}</StringArgument></UnitNode>
            <UnitNode id="node_2" x="400" y="0" enabled="true" unit="Demo.Print" />
            """, """<Connection><Source node="node_1" param="output" /><Target node="node_2" param="input" /></Connection>""");

        // PreProcessData builds and runs the server. Done means RunCodeAsync was issued and no
        // background task is left running.
        app.Send(new Message.PreProcessData());
        app.WaitFor(a => a.Commands.OfType<Command.RunCodeAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);
        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        // Only non-error output-window lines that do not start with "Node " are kept, which leaves
        // what the server printed.
        return app.ServerLines;
    }

    [Fact]
    public void GeneratedApiFilesBuildWithAProgramThatCallsThem()
    {
        using var app = new GraphApp().Open();

        // The demo graph doubles its 4 inputs, so 1, 2, 3, 4 comes out as 2 4 6 8.
        Assert.Equal("2 4 6 8", GenerateCompileAndRun(app, [1, 2, 3, 4], 4));
    }

    [Fact]
    public void MathAndActivationUnitsComputeInTheGeneratedCode()
    {
        using var app = new GraphApp();
        // Mul's second input is the unclipped input. So the rows become (1, 4, 9) and (4*4, 4*5,
        // 4*6) = (16, 20, 24). Their sums are 14 and 60, and 20 minus each gives 6 and -40.
        OpenGraph(app, """
            <ApiInputNode id="in" x="0" y="0" enabled="true"><Argument name="data_in" type="Float32" shape="[2,3]" frequency="100" description="Input" /></ApiInputNode>
            <UnitNode id="clip" x="200" y="0" enabled="true" unit="Drarelix.Units.Math.Clip"><DoubleArgument param="min">0</DoubleArgument><DoubleArgument param="max">4</DoubleArgument></UnitNode>
            <UnitNode id="mul" x="400" y="0" enabled="true" unit="Drarelix.Units.Math.Mul" />
            <UnitNode id="sum" x="600" y="0" enabled="true" unit="Drarelix.Units.Math.Sum"><Int32Argument param="axis">0</Int32Argument></UnitNode>
            <UnitNode id="sub" x="800" y="0" enabled="true" unit="Drarelix.Units.Math.SubFromConstant"><DoubleArgument param="A">20</DoubleArgument></UnitNode>
            <UnitNode id="relu" x="1000" y="0" enabled="true" unit="Drarelix.Units.TensorFlow.Layers.Activation"><StringArgument param="activation">relu</StringArgument></UnitNode>
            <ApiOutputNode id="out" x="1200" y="0" enabled="true"><Argument name="data_out" description="Output" /></ApiOutputNode>
            """, """
            <Connection><Source node="in" param="value" /><Target node="clip" param="input" /></Connection>
            <Connection><Source node="clip" param="output" /><Target node="mul" param="a" /></Connection>
            <Connection><Source node="in" param="value" /><Target node="mul" param="b" /></Connection>
            <Connection><Source node="mul" param="output" /><Target node="sum" param="input" /></Connection>
            <Connection><Source node="sum" param="output" /><Target node="sub" param="input" /></Connection>
            <Connection><Source node="sub" param="output" /><Target node="relu" param="input" /></Connection>
            <Connection><Source node="relu" param="output" /><Target node="out" param="value" /></Connection>
            """);

        // Rows (1, 2, 3) and (4, 5, 6), clipped to [0, 4], times themselves, summed per row, from
        // 20, then relu of 011.
        Assert.Equal("6 0", GenerateCompileAndRun(app, [1, 2, 3, 4, 5, 6], 2));
    }

    [Fact]
    public void AKerasModelWithConvolutionNormalizationPoolingAndLstmComputesInTheGeneratedCode()
    {
        // The array lengths match the weight shapes written below: the conv kernel has 3 * 2 * 4 =
        // 24 values, and the conv bias and each normalization vector have 4.
        float[] kernel = KerasH5.Values(24, 1), bias = KerasH5.Values(4, 2), gamma = KerasH5.Values(4, 3), beta = KerasH5.Values(4, 4), mean = KerasH5.Values(4, 5);
        // The LSTM has 3 units and 4 gates, so 12 columns: a 4 * 12 = 48 kernel, a 3 * 12 = 36
        // recurrent kernel and a bias of 12. The variance values are shifted up by 1.
        float[] variance = KerasH5.Values(4, 6).Select(x => x + 1).ToArray(), lstm = KerasH5.Values(48, 7), recurrent = KerasH5.Values(36, 8), lstmBias = KerasH5.Values(12, 9);
        using var app = new GraphApp();
        // The shapes are input 10x2, then a valid conv of width 3 giving 8x4, then pooling by 2
        // giving 4x4. The LSTM returns only its last step of 3 values, which is why 3 outputs are
        // read.
        KerasH5.Write(Path.Combine(app.Directory, "model.h5"),
            KerasH5.ModelConfig(false,
                ("InputLayer", "input_1", "\"batch_input_shape\": [null, 10, 2]"),
                ("Conv1D", "conv1d", "\"filters\": 4, \"kernel_size\": [3], \"strides\": [1], \"padding\": \"valid\", \"dilation_rate\": [1], \"activation\": \"relu\""),
                ("BatchNormalization", "batch_normalization", "\"axis\": -1, \"epsilon\": 0.001"),
                ("MaxPooling1D", "max_pooling1d", "\"pool_size\": [2], \"strides\": [2], \"padding\": \"valid\""),
                ("LSTM", "lstm", "\"units\": 3, \"activation\": \"tanh\", \"recurrent_activation\": \"sigmoid\", \"return_sequences\": false")),
            null,
            ("conv1d", "kernel", [3, 2, 4], kernel), ("conv1d", "bias", [4], bias),
            ("batch_normalization", "gamma", [4], gamma), ("batch_normalization", "beta", [4], beta),
            ("batch_normalization", "moving_mean", [4], mean), ("batch_normalization", "moving_variance", [4], variance),
            ("lstm", "kernel", [4, 12], lstm), ("lstm", "recurrent_kernel", [3, 12], recurrent), ("lstm", "bias", [12], lstmBias));
        // The model node as the .h5 file dropped on the graph gives it, between the API input and output.
        OpenGraph(app, """
            <ApiInputNode id="in" x="0" y="0" enabled="true"><Argument name="data_in" type="Float32" shape="[10,2]" frequency="100" description="Input" /></ApiInputNode>
            <DotNetNode id="model" x="200" y="0" enabled="true">
              <Interop assembly="Drarelix.Units.KerasModel" class="Drarelix.Units.KerasModel.KerasModel" method="LoadNetwork" />
              <Input param="File" type="FileReference"><StringArgument>model.h5</StringArgument></Input>
              <Input param="input" type="Tensor" />
              <Output param="output" type="Tensor" />
            </DotNetNode>
            <ApiOutputNode id="out" x="400" y="0" enabled="true"><Argument name="data_out" description="Output" /></ApiOutputNode>
            """, """
            <Connection><Source node="in" param="value" /><Target node="model" param="input" /></Connection>
            <Connection><Source node="model" param="output" /><Target node="out" param="value" /></Connection>
            """);

        // The 20 inputs fill the 10x2 input tensor.
        var input = KerasH5.Values(20, 10);
        // The expected values are computed in C# in the model's own order: convolution, relu, then
        // batch normalization. Below come pooling of the 8 rows with Enumerable.Max and the LSTM
        // over the 4 pooled steps.
        var x = KerasReference.BatchNormalization(KerasReference.Relu(KerasReference.Conv2D(input, 10, 1, kernel, 3, 1, bias)), gamma, beta, mean, variance);
        // AssertClose allows a difference of 1e-4 per value, for float rounding between C# and C.
        AssertClose(KerasReference.Recurrent(KerasReference.Pool(x, 8, 1, 2, 1, Enumerable.Max), 4, lstm, recurrent, lstmBias, 3, false), GenerateCompileAndRun(app, input, 3));
    }

    [Fact]
    public void AnOldGraphWithHannAndRealFftComputesInTheGeneratedCode()
    {
        using var app = new GraphApp();
        // The graph uses the Core.* unit ids. A real FFT of 4 samples gives 3 bins, each written
        // as a real and an imaginary value, so 6 outputs in the order re0, im0, re1, im1, re2,
        // im2.
        OpenGraph(app, """
            <ApiInputNode id="in" x="0" y="0" enabled="true"><Argument name="data_in" type="Float32" shape="[4]" frequency="100" description="Input" /></ApiInputNode>
            <UnitNode id="hann" x="200" y="0" enabled="true" unit="Core.Math.Hann"><BooleanArgument param="sym">false</BooleanArgument></UnitNode>
            <UnitNode id="fft" x="400" y="0" enabled="true" unit="Core.Math.Fft.RealFft" />
            <ApiOutputNode id="out" x="600" y="0" enabled="true"><Argument name="data_out" description="Output" /></ApiOutputNode>
            """, """
            <Connection><Source node="in" param="value" /><Target node="hann" param="input" /></Connection>
            <Connection><Source node="hann" param="output" /><Target node="fft" param="input" /></Connection>
            <Connection><Source node="fft" param="output" /><Target node="out" param="value" /></Connection>
            """);

        // A periodic Hann window of 4 is (0, 0.5, 1, 0.5): (0, 1, 3, 2), whose DFT at 0, 1 and 2 is
        // 6, -3 + i and 0.
        AssertClose([6, 0, -3, 1, 0, 0], GenerateCompileAndRun(app, [1, 2, 3, 4], 6));
    }

    [Theory]
    [InlineData(10, 10)]
    [InlineData(10, 12)]
    [InlineData(12, 10)]
    public void TwoSourcesAtDifferentRatesMeetInOneUnitThroughTheTimeStampedQueues(int aSeconds, int bSeconds)
    {
        // The three cases are equal lengths, b longer and a longer. In each case 10 s is the
        // shorter, so 50 * 10 = 500 lines are expected.
        using var app = new GraphApp();
        // Row i of a.csv (100 Hz) holds i, row i of b.csv (50 Hz) 1000 * i.
        WriteCsv(app, "a.csv", 100, aSeconds);
        // b's reader node sets frequency 50 to match the 50 rows a second written here.
        WriteCsv(app, "b.csv", 50, bSeconds, 1000);
        // a.csv gives a window of two rows every second step (50 Hz), b.csv a row every step.
        OpenGraph(app, """
            <UnitNode id="a" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">a.csv</StringArgument></UnitNode>
            <UnitNode id="window" x="200" y="0" enabled="true" unit="Core.Queues.SlidingWindow"><ShapeArgument param="window_shape">[2]</ShapeArgument><Int32Argument param="stride">2</Int32Argument></UnitNode>
            <UnitNode id="b" x="0" y="200" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">b.csv</StringArgument><DoubleArgument param="frequency">50</DoubleArgument></UnitNode>
            <UnitNode id="add" x="400" y="0" enabled="true" unit="Drarelix.Units.Math.Add" />
            <UnitNode id="print" x="600" y="0" enabled="true" unit="Demo.Print" />
            """, """
            <Connection><Source node="a" param="output" /><Target node="window" param="input" /></Connection>
            <Connection><Source node="window" param="output" /><Target node="add" param="a" /></Connection>
            <Connection><Source node="b" param="output" /><Target node="add" param="b" /></Connection>
            <Connection><Source node="add" param="output" /><Target node="print" param="input" /></Connection>
            """);

        // Window k (rows 2k and 2k + 1) meets row k of b.csv, and none is lost; the run ends with
        // the shorter file.
        app.Send(new Message.PreProcessData());
        app.WaitFor(a => a.Commands.OfType<Command.RunCodeAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);
        // Window k of a holds rows 2k and 2k + 1, and row k of b holds 1000k. So the sum is
        // (1002k, 1002k + 1); for k = 3 that is 3006 3007.
        Assert.Equal(Enumerable.Range(0, 50 * Math.Min(aSeconds, bSeconds)).Select(k => $"{1002 * k} {1002 * k + 1}"), app.ServerLines);
    }

    [Fact]
    public void CancelOfPreProcessDataEndsTheServer()
    {
        using var app = new GraphApp();
        // A Print that never returns keeps the server running.
        var print = Path.Combine(app.Directory, "Print", "print.h");
        // The newline printf in the copied demo's print.h becomes an endless loop. A one-row CSV
        // is enough to reach it.
        File.WriteAllText(print, File.ReadAllText(print).Replace("""printf("\n");""", "for (;;) ;"));
        File.WriteAllText(Path.Combine(app.Directory, "a.csv"), "x\n1\n");
        OpenGraph(app, """
            <UnitNode id="a" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">a.csv</StringArgument></UnitNode>
            <UnitNode id="print" x="200" y="0" enabled="true" unit="Demo.Print" />
            """, """
            <Connection><Source node="a" param="output" /><Target node="print" param="input" /></Connection>
            """);

        app.Send(new Message.PreProcessData());
        app.WaitFor(a => a.Commands.OfType<Command.RunCodeAsync>().Any());
        // The RunCodeAsync command carries both the server path, used to find the process, and the
        // task id to cancel.
        var run = app.Commands.OfType<Command.RunCodeAsync>().Single();
        var server = Path.GetFileName(run.ServerPath.Path);
        // Cancelling only after the process shows up makes sure a running server is what gets
        // ended. The next wait fails through WaitFor's time limit if the process never exits.
        app.WaitFor(_ => System.Diagnostics.Process.GetProcessesByName(server).Any());
        app.Send(new Message.CancelBackgroundTask(run.TaskId));
        app.WaitFor(_ => !System.Diagnostics.Process.GetProcessesByName(server).Any());
    }

    [Fact]
    public void ThreeSourcesMeetInAChainOfTwoUnits()
    {
        using var app = new GraphApp();
        // 10 s of each: row i of a.csv (100 Hz) holds i, of b.csv (50 Hz) 1000 * i, of c.csv (200 Hz) i.
        WriteCsv(app, "a.csv", 100, 10);
        WriteCsv(app, "b.csv", 50, 10, 1000);
        // c at 200 Hz with windows of 2 and stride 4 gives 50 windows a second, the same rate as
        // add1's sums.
        WriteCsv(app, "c.csv", 200, 10);
        // a's windows [2]/2 meet b's rows in add1, whose sums meet c's windows [2]/4 in add2: all at
        // 50 Hz. c's loop comes first, so compute calls add2's scope before add1's, which calls it too.
        OpenGraph(app, """
            <UnitNode id="c" x="0" y="400" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">c.csv</StringArgument><DoubleArgument param="frequency">200</DoubleArgument></UnitNode>
            <UnitNode id="window_c" x="200" y="400" enabled="true" unit="Core.Queues.SlidingWindow"><ShapeArgument param="window_shape">[2]</ShapeArgument><Int32Argument param="stride">4</Int32Argument></UnitNode>
            <UnitNode id="a" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">a.csv</StringArgument></UnitNode>
            <UnitNode id="window_a" x="200" y="0" enabled="true" unit="Core.Queues.SlidingWindow"><ShapeArgument param="window_shape">[2]</ShapeArgument><Int32Argument param="stride">2</Int32Argument></UnitNode>
            <UnitNode id="b" x="0" y="200" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">b.csv</StringArgument><DoubleArgument param="frequency">50</DoubleArgument></UnitNode>
            <UnitNode id="add1" x="400" y="0" enabled="true" unit="Drarelix.Units.Math.Add" />
            <UnitNode id="add2" x="600" y="0" enabled="true" unit="Drarelix.Units.Math.Add" />
            <UnitNode id="print" x="800" y="0" enabled="true" unit="Demo.Print" />
            """, """
            <Connection><Source node="a" param="output" /><Target node="window_a" param="input" /></Connection>
            <Connection><Source node="window_a" param="output" /><Target node="add1" param="a" /></Connection>
            <Connection><Source node="b" param="output" /><Target node="add1" param="b" /></Connection>
            <Connection><Source node="c" param="output" /><Target node="window_c" param="input" /></Connection>
            <Connection><Source node="add1" param="output" /><Target node="add2" param="a" /></Connection>
            <Connection><Source node="window_c" param="output" /><Target node="add2" param="b" /></Connection>
            <Connection><Source node="add2" param="output" /><Target node="print" param="input" /></Connection>
            """);

        // Sum k of add1 (1002 * k, 1002 * k + 1) meets window k of c.csv (rows 4k, 4k + 1).
        app.Send(new Message.PreProcessData());
        app.WaitFor(a => a.Commands.OfType<Command.RunCodeAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);
        // Window k of c is (4k, 4k + 1). Added to add1's (1002k, 1002k + 1), it gives (1006k,
        // 1006k + 2). 10 s at 50 Hz gives 500 lines.
        Assert.Equal(Enumerable.Range(0, 500).Select(k => $"{1006 * k} {1006 * k + 2}"), app.ServerLines);
    }

    [Fact]
    public void RemoteServerIsSavedAsAZipWithItsMakefile()
    {
        using var app = new GraphApp().Open();
        var zip = Path.Combine(app.Directory, "server.zip");

        // The same two-message remote save as in the fixed-point test, with the same wait for the
        // background tasks to end.
        app.Send(new Message.ExecuteGraphRemote(), new Message.SaveServerInExecuteRemoteDialog(new FileSystemPath(zip)));
        app.WaitFor(a => a.Commands.OfType<Command.SaveRemoteServerAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);

        using var archive = ZipFile.OpenRead(zip);
        // The archive must hold exactly these two entries, in this order.
        Assert.Equal(["server.c", "Makefile"], archive.Entries.Select(e => e.FullName));
        using var server = new StreamReader(archive.GetEntry("server.c")!.Open());
        Assert.Contains("void main(void)", server.ReadToEnd());
    }

    [Fact]
    public void CopiedNodesArePastedBack()
    {
        using var app = new GraphApp().Open();
        var unit = app.MainDocument.Unit;

        // Selecting every node and connection of the main unit, then copying, raises the clipboard
        // XML as an event.
        app.Send(new Message.SelectGraphElements(unit.Nodes.Select(n => n.Id).ToImmutableHashSet(), unit.Connections.Select(c => c.Id).ToImmutableHashSet()),
            new Message.CopySelectedGraphItems());
        app.WaitFor(a => a.Events.OfType<Event.GraphClipboardDataAvailable>().Any());
        var xml = app.Events.OfType<Event.GraphClipboardDataAvailable>().Single().Xml;
        // Pasting at (0, 300) adds a second copy of every node. With 6 nodes the demo's 3 nodes
        // have doubled.
        app.Send(new Message.PasteGraphItems(xml, new Point(0, 300)));
        app.WaitFor(a => a.MainDocument.Unit.Nodes.Count == 6);

        var pasted = app.MainDocument.Unit;
        // The original Scale node and its copy. The 4 connections are the demo's 2 twice, so
        // pasted connections join the pasted nodes.
        Assert.Equal(2, pasted.Nodes.OfType<Node.Unit>().Count(n => n.UnitId == new UnitId("Drarelix.Units.Math.Scale")));
        Assert.Equal(4, pasted.Connections.Count);
    }

    [Fact]
    public void AUnitMissingFromTheLibraryStopsCodeGeneration()
    {
        using var app = new GraphApp();
        var main = Path.Combine(app.Directory, "Main.imunit");
        // Only the unit id changes, so the link error lands on the node that used Scale, node_1.
        File.WriteAllText(main, File.ReadAllText(main).Replace("Drarelix.Units.Math.Scale", "Drarelix.Units.Math.Missing"));
        app.Open();
        var linkError = Assert.Single(app.Project.LinkResults!.Contexts.Values.SelectMany(c => c.Errors.Entities));
        Assert.Equal(new NodeId("node_1"), linkError.Key);

        app.Send(new Message.ExecuteGraph());
        // Only an error dialog ends this wait. No session is expected.
        app.WaitFor(a => a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        var error = app.Events.OfType<Event.ShowErrorDialogRequested>().Single().ErrorMessage;
        Assert.Contains("Unable to find unit definition (Drarelix.Units.Math.Missing)", error);
        // No C compile command may be issued once code generation fails.
        Assert.Empty(app.Commands.OfType<Command.CompileCCodeAsync>());
    }

    [Fact]
    public void CThatFailsToCompileReportsGccsMessage()
    {
        using var app = new GraphApp();
        var main = Path.Combine(app.Directory, "Main.imunit");
        // The main graph now uses Demo.Broken, whose C must reach gcc and fail there.
        File.WriteAllText(main, File.ReadAllText(main).Replace("Drarelix.Units.Math.Scale", "Demo.Broken"));
        app.Open();

        app.Send(new Message.ExecuteGraph());
        app.WaitFor(a => a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        var error = app.Events.OfType<Event.ShowErrorDialogRequested>().Single().ErrorMessage;
        Assert.Contains("C compilation failed", error);
        // The dialog must carry both the app's own wording and gcc's diagnostic text.
        Assert.Contains("error: expected", error);
    }

    /// <summary>
    /// Generates the graph's API files through the code generation dialog, builds them with a
    /// program that computes one frame, and returns the outputs it prints.
    /// </summary>
    private static string GenerateCompileAndRun(GraphApp app, float[] input, int outputCount)
    {
        // The code generation dialog is opened and confirmed. Done means SaveCodeFilesAsync was
        // issued and no background task is running.
        app.Send(new Message.GenerateSourceCode(), new Message.GenerateInCodeGenerationDialog());
        app.WaitFor(a => a.Commands.OfType<Command.SaveCodeFilesAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);

        var save = app.Commands.OfType<Command.SaveCodeFilesAsync>().Single();
        var directory = save.OutputDirectory.Path;
        // The caller program includes the generated header, calls IMAI_init once and IMAI_compute
        // for one frame, then prints each output with %g. The first value has no leading space, so
        // the printed text compares exactly to strings such as "2 4 6 8".
        File.WriteAllText(Path.Combine(directory, "run.c"), $$"""
            #include <stdio.h>
            #include "{{save.OutputFileName}}.h"
            int main(void)
            {
                float input[{{input.Length}}] = { {{string.Join(", ", input)}} }, output[{{outputCount}}];
                IMAI_init();
                IMAI_compute(input, output);
                for (int i = 0; i < {{outputCount}}; i++)
                    printf(i ? " %g" : "%g", output[i]);
                return 0;
            }
            """);
        // Empty output means gcc printed no warnings or errors at all. -lm links the C math
        // library.
        Assert.Equal("", Run("gcc", $"-std=gnu99 -o run run.c {save.OutputFileName}.c -lm", directory));
        // The built program runs in the output directory, and its printed text is returned for the
        // caller to check.
        return Run(Path.Combine(directory, "run"), "", directory);
    }

    /// <summary>
    /// Opens the demo project with a main unit of the given nodes and connections, and checks that
    /// it links without errors.
    /// </summary>
    private static void OpenGraph(GraphApp app, string nodes, string connections)
    {
        // The whole main unit is replaced, but its id stays Demo.Main, so MainDocument and Open
        // still find it.
        File.WriteAllText(app.MainUnitFile.Path, $"""
            <Drarelix version="2.0.0.0"><Compound unit="Demo.Main">
            <Nodes>{nodes}</Nodes><Connections>{connections}</Connections>
            </Compound></Drarelix>
            """);
        app.Open();
        // Unlike the first test, this checks every link context, including nested units.
        Assert.Empty(app.Project.LinkResults!.Contexts.Values.SelectMany(c => c.Errors.Entities));
    }

    /// <summary>Writes seconds of a CSV at rate rows a second with its time column: row i holds i * scale.</summary>
    private static void WriteCsv(GraphApp app, string name, int rate, int seconds, int scale = 1) =>
        File.WriteAllText(Path.Combine(app.Directory, name), "Time (seconds),x\n" + string.Concat(Enumerable.Range(0, rate * seconds).Select(i => FormattableString.Invariant($"{i / (double)rate},{scale * i}\n"))));

    /// <summary>
    /// The output is split on single spaces and parsed with float.Parse. Assert.Equal needs equal
    /// counts and every pair within 1e-4.
    /// </summary>
    private static void AssertClose(float[] expected, string output) =>
        Assert.Equal(expected, output.Split(' ').Select(float.Parse), (a, b) => Math.Abs(a - b) < 1e-4);

    private static string Run(string file, string arguments, string directory)
    {
        // Both streams are redirected, so everything the program prints comes back to the caller.
        // The exit code is not read, so callers judge by the text alone.
        using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments)
        {
            WorkingDirectory = directory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Standard output is read to its end first, then standard error is added after it.
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }
}
