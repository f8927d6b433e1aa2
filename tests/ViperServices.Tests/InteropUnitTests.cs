using System.Diagnostics;
using Drarelix.Viper.Api;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Shell.Interop;
using NAudio.Wave;

namespace ViperServices.Tests;

/// <summary>The units whose running side is a .NET interop class, run through 069's CommandHandler.</summary>
public class InteropUnitTests
{
    [Fact]
    public void AWaveFileIsReadThroughItsInteropUnitWhenTheGraphPreprocessesData()
    {
        using var app = new GraphApp();
        using (var writer = new WaveFileWriter(Path.Combine(app.Directory, "sound.wav"), new WaveFormat(8000, 16, 2)))
        {
            short[] samples = [0, 16384, -16384, 8192];
            writer.WriteSamples(samples, 0, samples.Length);
        }
        var main = Path.Combine(app.Directory, "Main.imunit");
        File.WriteAllText(main, File.ReadAllText(main)
            .Replace("""<ApiInputNode id="node_0" x="0" y="0" enabled="true">""", """<UnitNode id="node_0" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.WaveFileReaderNAudio">""")
            .Replace("""<Argument name="data_in" type="Float32" shape="[4]" frequency="100" description="Input" />""", """<StringArgument param="file_path">sound.wav</StringArgument>""")
            .Replace("</ApiInputNode>", "</UnitNode>")
            .Replace("""<Source node="node_0" param="value" />""", """<Source node="node_0" param="output" />""")
            .Replace("""<ApiOutputNode id="node_2" x="400" y="0" enabled="true">""", """<UnitNode id="node_2" x="400" y="0" enabled="true" unit="Demo.Print">""")
            .Replace("""<Argument name="data_out" description="Output" />""", "")
            .Replace("</ApiOutputNode>", "</UnitNode>")
            .Replace("""<Target node="node_2" param="value" />""", """<Target node="node_2" param="input" />"""));
        app.Open();

        app.Send(new Message.PreProcessData());
        app.WaitFor(a => a.Commands.OfType<Command.RunCodeAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);

        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        Assert.Equal(["0 1", "-1 0.5"], app.ServerLines);
    }

    [Fact]
    public async Task ASourceToTrackGraphLinksAndItsRunnerStreamsAWholeCsvThroughThePipe()
    {
        using var app = TrackGraph().Open();
        Assert.Empty(app.Project.LinkResults!.Contexts[new LinkedNodePath(new UnitId("Demo.Main"), null)].Errors.Entities);

        Assert.Equal(TrackPackets, await LocalTrackValues(app));
    }

    [Fact]
    public async Task ATrackBehindAWindowGetsForEachWindowTheTimesOfTheRowThatCompletedIt()
    {
        using var app = TrackGraph("""
            <UnitNode id="csv" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">window.csv</StringArgument></UnitNode>
            <UnitNode id="node_1" x="200" y="0" enabled="true" unit="Core.Queues.SlidingWindow"><ShapeArgument param="window_shape">[2]</ShapeArgument><Int32Argument param="stride">2</Int32Argument></UnitNode>
            """, """<Connection><Source node="csv" param="output" /><Target node="node_1" param="input" /></Connection>""");
        File.WriteAllText(Path.Combine(app.Directory, "window.csv"), "Time (seconds),x\n1,1\n1.25,2\n1.5,3\n1.75,4\n");
        app.Open();

        // The window has no times of its own: each window (rows 2k and 2k + 1) keeps those of the
        // row that completed it.
        Assert.Equal(new[] { 1.25f, 1.26f, 1, 2, 1.75f, 1.76f, 3, 4 }, await LocalTrackValues(app));
    }

    [Fact]
    public async Task TheRemoteServerOfASourceToTrackGraphIsMadeWithItsMakefileAndTalksTcp()
    {
        using var app = TrackGraph().Open();

        // The remote host setting points at this machine: the deploy command unpacks the zip here,
        // and its Makefile builds and runs the server in the background.
        app.Send(new Message.ExecuteGraphRemote(),
            new Message.SetLocationInExecuteRemoteDialog(Path.Combine(app.Directory, "remote")),
            new Message.SetCommandLineInExecuteRemoteDialog("python3 -m zipfile -e server.zip {Location} && cd {Location} && (timeout 60 make > make.log 2>&1 &)"),
            new Message.StartInExecuteRemoteDialog());
        // What 058's RemoteSession does: the interops connect to the server's ports.
        Assert.Equal(TrackPackets, await TrackValues(OpenedSession(app)));
        Assert.True(File.Exists(Path.Combine(app.Directory, "remote", "server")));
    }

    [Fact]
    public async Task WithoutDeployingTheRemoteDialogConnectsToTheServerAlreadyRunningAtItsHost()
    {
        using var app = TrackGraph().Open();
        var zip = Path.Combine(app.Directory, "server.zip");
        app.Send(new Message.ExecuteGraphRemote(), new Message.SaveServerInExecuteRemoteDialog(new Brirotra.FileSystemPath(zip)));
        app.WaitFor(a => a.Commands.OfType<Command.SaveRemoteServerAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);
        // The user has unpacked the saved server on the host and started it there.
        System.IO.Compression.ZipFile.ExtractToDirectory(zip, Path.Combine(app.Directory, "remote"));
        using var server = Process.Start(new ProcessStartInfo("timeout", "60 make") { WorkingDirectory = Path.Combine(app.Directory, "remote") });

        app.Send(new Message.SetDeployServerInExecuteRemoteDialog(false), new Message.StartInExecuteRemoteDialog());
        Assert.Equal(TrackPackets, await TrackValues(OpenedSession(app)));
        Assert.Empty(app.Commands.OfType<Command.DeployAndRunRemoteServerAsync>());
    }

    [Fact]
    public async Task AMeetingOfTwoSourcesGivesItsTrackEachPacketsFloat32Times()
    {
        using var app = TrackGraph("""
            <UnitNode id="a" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">a.csv</StringArgument><DoubleArgument param="frequency">10</DoubleArgument></UnitNode>
            <UnitNode id="window" x="200" y="0" enabled="true" unit="Core.Queues.SlidingWindow"><ShapeArgument param="window_shape">[2]</ShapeArgument><Int32Argument param="stride">2</Int32Argument></UnitNode>
            <UnitNode id="b" x="0" y="200" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">b.csv</StringArgument><DoubleArgument param="frequency">5</DoubleArgument></UnitNode>
            <UnitNode id="node_1" x="200" y="100" enabled="true" unit="Drarelix.Units.Math.Add" />
            """, """
            <Connection><Source node="a" param="output" /><Target node="window" param="input" /></Connection>
            <Connection><Source node="window" param="output" /><Target node="node_1" param="a" /></Connection>
            <Connection><Source node="b" param="output" /><Target node="node_1" param="b" /></Connection>
            """);
        // 4 s of each, without time columns: row i of a.csv (10 Hz) holds i, row k of b.csv (5 Hz) 100 * k.
        File.WriteAllText(Path.Combine(app.Directory, "a.csv"), "x\n" + string.Concat(Enumerable.Range(0, 40).Select(i => $"{i}\n")));
        File.WriteAllText(Path.Combine(app.Directory, "b.csv"), "x\n" + string.Concat(Enumerable.Range(0, 20).Select(k => $"{100 * k}\n")));
        app.Open();

        // Window k (rows 2k and 2k + 1) meets row k of b.csv. Both end at (k + 1) / 5 s: the first and
        // last of the frames' end stamps, the packet's (begin, end).
        Assert.Equal(Enumerable.Range(0, 20).SelectMany(k => new[] { (float)((k + 1) / 5.0), (float)((k + 1) / 5.0), 102 * k, 102 * k + 1 }), await LocalTrackValues(app));
    }

    private static ViperSessionInfo OpenedSession(GraphApp app)
    {
        app.WaitFor(a => a.State.Documents.Entities.Values.OfType<Document.ViperSession>().Any() || a.Events.OfType<Event.ShowErrorDialogRequested>().Any());
        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        return Assert.Single(app.State.Documents.Entities.Values.OfType<Document.ViperSession>()).SessionInfo;
    }

    /// <summary>Starts the graph and the server as 058's LocalSession does (it runs the server, then the
    /// interops connect to its pipes), and returns what the track read to the end.</summary>
    private static async Task<float[]> LocalTrackValues(GraphApp app)
    {
        app.Send(new Message.ExecuteGraph());
        var session = OpenedSession(app);
        using var server = Process.Start("timeout", $"60 {session.LocalServerFilePath!.Value.Path}");
        return await TrackValues(session);
    }

    /// <summary>Starts the interops of a session, and returns what its track read to the end.</summary>
    private static async Task<float[]> TrackValues(ViperSessionInfo session)
    {
        await using var interops = new InteropInstanceManager(session.GraphExecutionContext.Interops, Path.GetTempPath(), null);
        await interops.InitializeAsync();
        await interops.StartAsync(CancellationToken.None);
        return TrackStandIn.Values;
    }

    /// <summary>
    /// The packets of the track: each row's begin (its time column) and end (a period of the reader's
    /// 100 rows a second later), then its values.
    /// </summary>
    private static readonly float[] TrackPackets = [1, 1.01f, 1, 2, 1.25f, 1.26f, 3, 4.5f, 1.5f, 1.51f, 5, 6];

    /// <summary>
    /// The given nodes (by default a CSV reader of track.csv) -> 010's data track, whose interop is
    /// <see cref="TrackStandIn"/>, from node_1's output.
    /// </summary>
    private static GraphApp TrackGraph(string nodes = """<UnitNode id="node_1" x="0" y="0" enabled="true" unit="Drarelix.Units.Io.CsvFileReader"><StringArgument param="file_path">track.csv</StringArgument></UnitNode>""", string connections = "")
    {
        var app = new GraphApp();
        File.WriteAllText(Path.Combine(app.Directory, "track.csv"), "Time (seconds),x,y\n1,1,2\n1.25,3,4.5\n1.5,5,6\n");
        Directory.CreateDirectory(Path.Combine(app.Directory, "Track"));
        File.WriteAllText(Path.Combine(app.Directory, "Track", "DataTrack.imunit"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Track", "DataTrack.imunit"))
            .Replace("""assembly="MiveLia.Modules.DataTrack.Unit" class="MiveLia.Modules.DataTrack.Unit.DataTrack" """, """assembly="ViperServices.Tests" class="ViperServices.Tests.TrackStandIn" """));
        File.WriteAllText(app.MainUnitFile.Path, $$"""
            <Drarelix version="2.0.0.0"><Compound unit="Demo.Main"><Nodes>
              {{nodes}}
              <UnitNode id="node_2" x="400" y="0" enabled="true" unit="MiveLia.Modules.DataTrack" />
            </Nodes><Connections>{{connections}}<Connection><Source node="node_1" param="output" /><Target node="node_2" param="data" /></Connection></Connections></Compound></Drarelix>
            """);
        return app;
    }
}

/// <summary>
/// Stands in for the interop class of 010's data track (a WPF class): reads the track's pipe to its
/// end and keeps the floats.
/// </summary>
public sealed class TrackStandIn : IInterop
{
    private Stream _pipe;

    public static float[] Values { get; private set; }

    public Task InitializeAsync(IInteropContext context)
    {
        _pipe = (Stream)context.RawArgs["pipe"];
        return Task.CompletedTask;
    }

    public Task StartAsync(CancellationToken cancellationToken) => Task.Run(() =>
    {
        using var data = new MemoryStream();
        _pipe.CopyTo(data);
        Values = new float[data.Length / 4];
        Buffer.BlockCopy(data.ToArray(), 0, Values, 0, data.ToArray().Length);
    });

    public Task StopWriteAsync() => Task.CompletedTask;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
