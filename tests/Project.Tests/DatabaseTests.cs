/*
 * Tests the path from database sessions to labels. The first test rebuilds the fixture's train
 * session as the import dialog would, with tracks and paths but `DateTime.MinValue` timestamps and
 * an empty histogram. `SessionImportService.ScanMetadata` then fills in the metadata by reading
 * the payload files through a `FileStorage` rooted at the fixture folder. The second test writes a
 * one-layer Dense .h5 model with `KerasH5` and runs `ModelLabelGeneration` over session s1. It
 * then checks the label runs written into that session's timeline.
 */
using System.Diagnostics;
using Brirotra;
using Brirotra.Natrix.DatabaseControls.Services;
using Brirotra.Natrix.Interoperability;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Modules.NatrixProject.Helpers;
using MiveLia.Track.Context;

namespace Project.Tests;

/// <summary>The database's sessions as the studio imports them and labels them with a model.</summary>
public class DatabaseTests
{
    [Fact]
    public void ImportedSessionGetsMetadataFromItsPayloadFiles()
    {
        using var folder = new ProjectFolder();
        // `Database["train"]` holds only s1 in the fixture, so `Single` gives that session, and
        // its paths are relative to the project folder.
        var loaded = ImProject.Load(folder.ProjectFile).Database["train"].Single();
        // As the import dialog adds it: tracks and paths, no metadata.
        var imported = new Session(loaded.Name, loaded.SessionFilePath, loaded.DataTrack, loaded.AvailableDataTracks.ToList(), loaded.DataFilePath, DateTime.MinValue,
            loaded.LabelTrack, loaded.AvailableLabelTracks.ToList(), loaded.LabelFilePath, DateTime.MinValue, Guid.NewGuid(), Guid.Empty, false, new());
        using var storage = new FileStorage(folder.Directory, false, true);

        var session = new SessionImportService().ScanMetadata(storage, "/", imported);

        // The fixture's labels.csv holds one "walk" label starting at 0 and lasting 0.3 s, so the
        // scan yields one bin with count 1 and length 0.3 s.
        Assert.Equal(new SymbolBin("walk", 1, TimeSpan.FromSeconds(0.3)), session.Histogram.Single());
        // The data track has the three columns x, y and z, giving shape [3], and its rows are 0.05
        // s apart, matching 20 samples per second.
        Assert.Equal(("[3]", 20u), (session.Shape.ToString(), session.SampleRate));
        // Both sides are compared in UTC, so the check holds whatever kind of `DateTime` the scan
        // stores.
        Assert.Equal(File.GetLastWriteTimeUtc(folder.PathOf("data/s1/labels.csv")), session.LabelFileLastModified.ToUniversalTime());
    }

    /// <summary>
    /// Both cases point to the same s1 files. With the project at the storage root, the session
    /// paths start with "data/"; with the project inside data/, they are relative to that folder.
    /// </summary>
    [Theory]
    [InlineData("/project.improj", "data/")]
    // A project file in a subfolder of the storage: the output folder is relative to it.
    [InlineData("/data/project.improj", "")]
    public void ModelLabelsEachRunOfFramesWithItsBestOutput(string projectFile, string sessionFolder)
    {
        using var folder = new ProjectFolder();
        // out0 = relu(z), out1 = relu(1 - z) over the rows (i, -i, i % 3).
        Natrix.Tests.KerasH5.Write(folder.PathOf("model.h5"),
            "{\"class_name\": \"Sequential\", \"config\": {\"name\": \"m\", \"layers\": [" +
            "{\"class_name\": \"Dense\", \"config\": {\"name\": \"dense\", \"units\": 2, \"activation\": \"relu\", \"dtype\": \"float32\", \"batch_input_shape\": [null, 3]}}]}}",
            "<MiveLia><Model name=\"m\"><Preprocessor intype=\"f32\" inshape=\"[3]\" infreq=\"20\" /></Model></MiveLia>",
            ("dense", "kernel", [3, 2], [0, 0, 0, 0, 1, -1]),
            ("dense", "bias", [2], [0, 1]));
        // `FilePath` is a storage path, and `SourceSessionFiles` are resolved against its folder,
        // which is what the two inline cases vary.
        var project = new PreprocessorProject
        {
            Storage = new FileStorage(folder.Directory, false, true),
            FilePath = projectFile,
            LayerListInput = new LayerList(),
            ResourceManager = new Drarelix.Natrix.Middleware.ResourceManager(true),
            SourceSessionFiles = [new SessionFiles { DataFilePath = sessionFolder + "s1/data.csv", SessionFilePath = sessionFolder + "s1/s1.imsession" }],
        };

        // Output 0 is labelled "walk" and output 1 "run". `Enumerable.Max` merges the confidences
        // of the frames in one run. The callback runs the given command in the given directory and
        // blocks until it exits.
        var labels = ModelLabelGeneration.Run(project, [], folder.PathOf("model.h5"), ["walk", "run"], 0.5, Enumerable.Max, "labels",
            (directory, command, _) => Process.Start(new ProcessStartInfo(command) { WorkingDirectory = directory })!.WaitForExit());

        // The labels come back keyed by timeline id, so the id is read back from s1's session
        // file.
        var session = labels[new SessionFileContext(folder.PathOf("data/s1/s1.imsession")).GetTimelines().Single().Id];
        // Kernel rows are (0,0), (0,0), (1,-1) and the bias is (0,1), so z = i % 3 gives these
        // outputs: z=0 gives (0,1), best "run" at 1; z=1 gives (1,0), "walk" at 1; z=2 gives
        // (2,0), "walk" at 2. Rows 1 and 2 therefore merge into walk from 0.05 s lasting 0.1 s
        // with max confidence 2, and the pattern repeats every 3 rows up to 0.5 s.
        Assert.Equal(
            ["run 0 0.05 1", "walk 0.05 0.1 2", "run 0.15 0.05 1", "walk 0.2 0.1 2", "run 0.3 0.05 1", "walk 0.35 0.1 2", "run 0.45 0.05 1", "walk 0.5 0.1 2"],
            session.Select(x => FormattableString.Invariant($"{x.Text} {x.Start} {Math.Round(x.Duration, 3)} {x.Confidence}")));
    }
}
