/*
 * Tests the session import flow on a temporary folder holding two sessions, s1 and s2, each with a
 * CSV data file and a label file. ScanDirectory sorts the files into project track imports,
 * per-session track imports and existing sessions. CompleteImport turns those scan results into
 * session files, and LabeledDatabaseImport loads the written files into a database. The
 * constructor builds a fresh directory for each test and Dispose deletes it, so a test that adds
 * or removes files cannot affect another.
 */
using Brirotra.Natrix.Project;
using MiveLia.Modules.DataImport.Api;
using MiveLia.Modules.DataImport.Helpers;

namespace DataImport.Tests;

public class SessionImportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own uniquely named
    /// directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("dataimport").FullName;

    public SessionImportTests()
    {
        foreach (var session in new[] { "s1", "s2" })
        {
            Directory.CreateDirectory(Path.Combine(_dir, session));
            // A time column and one value column x, with two rows at 0 and 0.1 seconds.
            File.WriteAllText(Path.Combine(_dir, session, session + ".csv"), "Time (seconds),x\n0,1\n0.1,2\n");
            // The label file has only its header line and no labels.
            File.WriteAllText(Path.Combine(_dir, session, session + ".label"), "Time(Seconds),Length(Seconds),Label(string),Confidence(double),Comment(string)\n");
        }
    }

    /// <summary>
    /// The recursive delete also removes the session folders and any files a test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Folders_are_scanned_turned_into_sessions_and_imported_into_the_project_database()
    {
        var scan = SessionImportHelper.ScanDirectory(_dir, DataImportProjectType.Classification);
        // The two file kinds become the tracks "data" and "label". Order keeps the check
        // independent of scan order.
        Assert.Equal(["data", "label"], scan.ProjectTrackImports.Select(x => x.TrackName).Order());
        // No session file exists yet, so both s1 and s2 count as new.
        Assert.Equal(2, scan.Summary.SummaryStatisticByName[SessionImportHelper.NumberOfNewSessionFiles]);

        // Returns the paths of the written session files, one for each session folder.
        var sessionFiles = SessionImportHelper.CompleteImport(scan.ProjectTrackImports, scan.SessionTrackImportsBySessionDirectory, scan.ExistingSessions);
        Assert.Equal(2, sessionFiles.Count);

        var database = new LabeledDatabase();
        var import = new LabeledDatabaseImport(database, _dir);
        // The import takes paths relative to _dir, with _dir passed as the base.
        var relative = sessionFiles.Select(x => Path.GetRelativePath(_dir, x)).ToHashSet();
        import.ImportSessions(relative, _dir);
        import.ImportSessions(relative, _dir);

        // The same set was imported twice, yet the database still holds only 2 sessions.
        Assert.Equal(2, database.SessionCount());

        // A second scan finds the sessions just written.
        var rescan = SessionImportHelper.ScanDirectory(_dir, null);
        // The rescan passes no project type and counts the two session files written above as
        // existing.
        Assert.Equal(2, rescan.Summary.SummaryStatisticByName[SessionImportHelper.NumberOfExistingSessionFiles]);
    }

    [Fact]
    public void Anomaly_projects_leave_out_sessions_without_images()
    {
        var scan = SessionImportHelper.ScanDirectory(_dir, DataImportProjectType.Anomaly);

        // Neither session has an image, so in an Anomaly project every track is disabled and none
        // is included.
        Assert.All(scan.ProjectTrackImports, x => Assert.True(x.IsDisabled && !x.IsIncluded));
        // Both sessions are listed as incompatible and counted as excluded.
        Assert.Equal(2, scan.Summary.ProjectIncompatibleSessions.Count);
        Assert.Equal(2, scan.Summary.SummaryStatisticByName[SessionImportHelper.NumberOfExcludedSessions]);
    }

    [Fact]
    public void Sessions_lacking_a_track_are_listed_as_missing_it()
    {
        // After this delete, s2 has a data track but no label track.
        File.Delete(Path.Combine(_dir, "s2", "s2.label"));

        var scan = SessionImportHelper.ScanDirectory(_dir, DataImportProjectType.Classification);

        // The summary holds exactly one missing-track entry, for the s2 folder.
        Assert.Equal([new MissingTrack(Path.Combine(_dir, "s2"))], scan.Summary.MissingTracks);
    }

    [Fact]
    public void Images_with_upper_case_extensions_are_imported()
    {
        Directory.CreateDirectory(Path.Combine(_dir, "s3"));
        // s3 holds only an image file whose extension is upper case.
        File.WriteAllBytes(Path.Combine(_dir, "s3", "s3.JPG"), [0xFF, 0xD8, 0xFF, 0xD9]);

        var scan = SessionImportHelper.ScanDirectory(_dir, DataImportProjectType.Anomaly);
        // The upper-case .JPG is still found as an included image track.
        Assert.Contains(scan.ProjectTrackImports, x => x.TrackName == "image" && x.IsIncluded);

        // Only included tracks are passed in, so s1 and s2, which have no image, write nothing,
        // and only s3.imsession is produced.
        var sessionFiles = SessionImportHelper.CompleteImport(scan.ProjectTrackImports.Where(x => x.IsIncluded).ToList(), scan.SessionTrackImportsBySessionDirectory, scan.ExistingSessions);
        Assert.Equal([Path.Combine(_dir, "s3", "s3.imsession")], sessionFiles);
    }

    [Fact]
    public void Class_maps_are_read_from_lists_and_maps()
    {
        var list = Path.Combine(_dir, "list.yaml");
        File.WriteAllText(list, "path: data\nnames: [cat, dog]\n");
        var map = Path.Combine(_dir, "map.yaml");
        File.WriteAllText(map, "names:\n  3: cat\n  5: dog\n");
        var none = Path.Combine(_dir, "none.yaml");
        File.WriteAllText(none, "path: data\n");

        // A names list is keyed by position as strings: 0 maps to cat and 1 to dog.
        Assert.Equal(new Dictionary<string, string> { ["0"] = "cat", ["1"] = "dog" }, YamlClassMapFileParser.GetClassMap(list));
        // A names mapping keeps its own keys, 3 and 5.
        Assert.Equal(new Dictionary<string, string> { ["3"] = "cat", ["5"] = "dog" }, YamlClassMapFileParser.GetClassMap(map));
        // A file without names yields null, not an empty map.
        Assert.Null(YamlClassMapFileParser.GetClassMap(none));
    }
}
