using Drarelix.Viper.Core;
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
        // The server's lines, after the linker's notes on the nodes.
        var lines = app.Events.OfType<Event.WriteToOutputWindowRequested>().Where(e => !e.IsError).Select(e => e.Message);
        Assert.Equal(["0 1", "-1 0.5"], lines.Where(l => !string.IsNullOrEmpty(l) && !l.StartsWith("Node ")));
    }
}
