using System.Collections.Immutable;
using System.IO.Compression;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace ViperServices.Tests;

/// <summary>The jobs of the graph app's services, each run through 069's CommandHandler.</summary>
public class GraphAppTests
{
    [Fact]
    public void ProjectIsLoadedValidatedGeneratedAndCompiledWithGcc()
    {
        using var app = new GraphApp().Open();
        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        Assert.NotNull(app.Project.LinkResults);

        app.Send(new Message.ExecuteGraph());
        app.WaitFor(a => a.State.Documents.Entities.Values.OfType<Document.ViperSession>().Any() || a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        Assert.Empty(app.Events.OfType<Event.ShowErrorDialogRequested>());
        var session = Assert.Single(app.State.Documents.Entities.Values.OfType<Document.ViperSession>());
        var server = session.SessionInfo.LocalServerFilePath!.Value.Path;
        Assert.True(File.Exists(server));
        Assert.Contains("scale(data_in, data_out, 4);", File.ReadAllText(server + ".c"));
    }

    [Fact]
    public void RemoteServerIsSavedAsAZipWithItsMakefile()
    {
        using var app = new GraphApp().Open();
        var zip = Path.Combine(app.Directory, "server.zip");

        app.Send(new Message.ExecuteGraphRemote(), new Message.SaveServerInExecuteRemoteDialog(new FileSystemPath(zip)));
        app.WaitFor(a => a.Commands.OfType<Command.SaveRemoteServerAsync>().Any() && a.State.BackgroundTasks.Entities.Count == 0);

        using var archive = ZipFile.OpenRead(zip);
        Assert.Equal(["server.c", "Makefile"], archive.Entries.Select(e => e.FullName));
        using var server = new StreamReader(archive.GetEntry("server.c")!.Open());
        Assert.Contains("void main(void)", server.ReadToEnd());
    }

    [Fact]
    public void CopiedNodesArePastedBack()
    {
        using var app = new GraphApp().Open();
        var unit = app.MainDocument.Unit;

        app.Send(new Message.SelectGraphElements(unit.Nodes.Select(n => n.Id).ToImmutableHashSet(), unit.Connections.Select(c => c.Id).ToImmutableHashSet()),
            new Message.CopySelectedGraphItems());
        app.WaitFor(a => a.Events.OfType<Event.GraphClipboardDataAvailable>().Any());
        var xml = app.Events.OfType<Event.GraphClipboardDataAvailable>().Single().Xml;
        app.Send(new Message.PasteGraphItems(xml, new Point(0, 300)));
        app.WaitFor(a => a.MainDocument.Unit.Nodes.Count == 6);

        var pasted = app.MainDocument.Unit;
        Assert.Equal(2, pasted.Nodes.OfType<Node.Unit>().Count(n => n.UnitId == new UnitId("Demo.Scale")));
        Assert.Equal(4, pasted.Connections.Count);
    }

    [Fact]
    public void AUnitMissingFromTheLibraryStopsCodeGeneration()
    {
        using var app = new GraphApp();
        var main = Path.Combine(app.Directory, "Main.imunit");
        File.WriteAllText(main, File.ReadAllText(main).Replace("unit=\"Demo.Scale\"", "unit=\"Demo.Missing\""));
        app.Open();

        app.Send(new Message.ExecuteGraph());
        app.WaitFor(a => a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        var error = app.Events.OfType<Event.ShowErrorDialogRequested>().Single().ErrorMessage;
        Assert.Contains("Unable to find unit definition (Demo.Missing)", error);
        Assert.Empty(app.Commands.OfType<Command.CompileCCodeAsync>());
    }

    [Fact]
    public void CThatFailsToCompileReportsGccsMessage()
    {
        using var app = new GraphApp();
        var header = Path.Combine(app.Directory, "Scale", "scale.h");
        File.WriteAllText(header, File.ReadAllText(header).Replace("2 * *(input++);", "2 * *(input++)"));
        app.Open();

        app.Send(new Message.ExecuteGraph());
        app.WaitFor(a => a.Events.OfType<Event.ShowErrorDialogRequested>().Any());

        var error = app.Events.OfType<Event.ShowErrorDialogRequested>().Single().ErrorMessage;
        Assert.Contains("C compilation failed", error);
        Assert.Contains("error: expected", error);
    }
}
