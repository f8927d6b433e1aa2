/*
 * Builds a two-session project in a fresh temporary folder. The constructor writes, for s1 and for
 * s2, a 12-row data.csv, a labels.csv with one label, and a session file describing both tracks.
 * It then writes project.improj, which embeds the given preprocessor and lists s1 in train and s2
 * in test. `PathOf` resolves paths in the folder, `RunTool` starts the project command tool from
 * there with `dotnet`, and `Dispose` deletes the whole folder.
 */
using System.Diagnostics;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;

namespace Project.Tests;

/// <summary>
/// A small project in a fresh temporary folder, deleted after the test: project.improj whose
/// database has two sessions (s1 in train, s2 in test), each with a CSV data track and a label track.
/// </summary>
public sealed class ProjectFolder : IDisposable
{
    /// <summary>
    /// The folder is created once per instance, when it is constructed, and every path of the
    /// project lives under it.
    /// </summary>
    public string Directory { get; } = System.IO.Directory.CreateTempSubdirectory("project-tests").FullName;

    public string ProjectFile => Path.Combine(Directory, "project.improj");

    /// <summary>The preprocessor of the project file: a relu over frames of 6 rows.</summary>
    public const string ReluPreprocessor = """
        <Preprocessor inshape="6,3" intype="f32" infreq="20" outshape="6,3" outtype="f32">
          <Unit id="Core.Layers.Activation"><Argument param="activation" type="string">relu</Argument></Unit>
        </Preprocessor>
        """;

    /// <summary>
    /// The preprocessor is pasted verbatim into the project file, so it must be a single
    /// well-formed `Preprocessor` element.
    /// </summary>
    public ProjectFolder(string preprocessor = ReluPreprocessor)
    {
        foreach (var name in new[] { "s1", "s2" })
        {
            var folder = System.IO.Directory.CreateDirectory(Path.Combine(Directory, "data", name)).FullName;
            // Row i is at i/20 seconds with x = i, y = -i and z = i % 3. For i = 3 the line is
            // "0.15,3,-3,0"; invariant formatting keeps the decimal point a dot.
            var rows = Enumerable.Range(0, 12).Select(i => FormattableString.Invariant($"{i / 20.0},{i},{-i},{i % 3}"));
            File.WriteAllLines(Path.Combine(folder, "data.csv"), rows.Prepend("Time (seconds),x,y,z"));
            using (var stream = File.Create(Path.Combine(folder, "labels.csv")))
                CsvLabelFile.Write(stream, [new LabelModel("walk", 0, 0.3, 1, "")]);

            var timeline = new TimelineEntity { Name = name };
            // The data track gets shape 3 for its x, y and z columns and takes a timestamp from
            // the first CSV column; the label track's rows carry a begin and a duration.
            timeline.Tracks.Add(new TrackEntity(timeline) { Name = "data", FileName = "data.csv", PayloadStreamFormat = PayloadStreamFormats.DataCsv, TimeCoded = TimeCodedType.TimestampBegin, Shape = new Brirotra.Shape(3) });
            timeline.Tracks.Add(new TrackEntity(timeline) { Name = "labels", FileName = "labels.csv", PayloadStreamFormat = PayloadStreamFormats.LabelCsv, TimeCoded = TimeCodedType.TimestampBeginDuration });
            new SessionFileContext(Path.Combine(folder, name + ".imsession")) { WriteLegacy = true }.UpdateTimeline(timeline);
        }

        // Each data set has a target size of 0.5, and `DataFile length="0.6"` matches 12 rows at
        // 20 samples per second.
        File.WriteAllText(ProjectFile, $"""
            <?xml version="1.0" encoding="utf-8"?>
            <MiveLia version="1.1.0">
              <ProjectType>Classification</ProjectType>
              {preprocessor}
              <Database balance="AnnotatedLength">
                <SymbolMap><Symbol name="walk" id="1" weight="1" /></SymbolMap>
                <DataSet id="train" targetSize="0.5" labels="Complete">{Session("s1")}</DataSet>
                <DataSet id="test" targetSize="0.5" labels="Complete">{Session("s2")}</DataSet>
              </Database>
            </MiveLia>
            """);
    }

    /// <summary>
    /// Each call draws a new `Guid`, so s1 and s2 always get distinct session ids.
    /// </summary>
    private static string Session(string name) => $"""
        <Session name="{name}" sessionId="{Guid.NewGuid()}" dataTrack="data" labelTrack="labels">
          <DataFile shape="3" samplerate="20" start="0" length="0.6">data/{name}/data.csv</DataFile>
          <SessionFile>data/{name}/{name}.imsession</SessionFile>
          <LabelFile>data/{name}/labels.csv</LabelFile>
          <Labels><Label count="1" length="0.3">walk</Label></Labels>
        </Session>
        """;

    public string PathOf(string relativePath) => Path.Combine(Directory, relativePath);

    /// <summary>Runs the project tool (077) on the given arguments from the project folder.</summary>
    public (int ExitCode, string Output) RunTool(params string[] args)
    {
        // Both output streams are redirected so that `RunTool` can return everything the tool
        // prints.
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Directory, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Brirotra.Natrix.ProjectCommandTool.dll"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        // Standard error is read in the background while standard output is read to the end, so
        // neither pipe can fill up and stall the child process. The returned text is standard
        // output followed by standard error.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd() + error.Result;
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    /// <summary>
    /// The delete is recursive, removing the project, the data folders and anything the tool wrote.
    /// </summary>
    public void Dispose() => System.IO.Directory.Delete(Directory, true);
}
