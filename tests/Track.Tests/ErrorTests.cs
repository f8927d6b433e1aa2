/*
 * Checks how the track layer reacts to bad input. A payload outside the session folder is not
 * opened, a missing label payload gives no samples, and broken session or label XML gives nothing.
 * Bad CSV content instead throws: a `FormatException` for an unexpected label CSV, an `Exception`
 * for timestamps in a fixed-frequency CSV, and an `InvalidDataException` for NaN.
 */
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;

namespace Track.Tests;

public class ErrorTests
{
    [Fact]
    public void PayloadOutsideTheSessionFolderIsNotOpened()
    {
        using var folder = new SessionFolder();
        // The file sits next to the session folder, not inside it, and is named after that folder
        // so it cannot collide with another test's file.
        var outside = Path.Combine(Path.GetDirectoryName(folder.Directory)!, Path.GetFileName(folder.Directory) + "-outside.csv");
        File.WriteAllText(outside, "Time (seconds),x\n0,1\n");
        try
        {
            // The relative path climbs one level out of the session folder to reach the file.
            var relative = "../" + Path.GetFileName(outside);
            folder.SaveWithTrack(relative, PayloadStreamFormats.DataCsv, TimeCodedType.TimestampBegin);
            var context = folder.Context();
            var entity = context.GetTimelines().Single().Tracks.Single();

            // The path leaves the session folder, so no stream and no URI are returned, and the
            // repository reports the payload as not found.
            Assert.Null(context.OpenPayloadStream(entity));
            Assert.Null(context.TryGetPayloadUri(entity));
            Assert.True(folder.Open().Single().PayloadFileNotFound);
        }
        finally
        {
            // The file lies outside the `SessionFolder`, so deleting that folder would not remove
            // it; the `finally` deletes it here.
            File.Delete(outside);
        }
    }

    [Fact]
    public void MissingLabelPayloadIsReportedWhenScanned()
    {
        using var folder = new SessionFolder();
        // No l.label is written, so the track's payload is missing.
        folder.SaveWithTrack("l.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration);

        var track = (ILabelTrackRepository)folder.Open().Single();

        Assert.True(track.PayloadFileNotFound);
        // A missing payload yields zero samples rather than an exception.
        Assert.Equal(0, track.SampleCount);
    }

    [Fact]
    public void MalformedSessionFileGivesNoTimeline()
    {
        using var folder = new SessionFolder();
        // Truncated XML gives an empty timeline list instead of throwing.
        File.WriteAllText(folder.SessionPath, "<MiveLia><Timeline>");

        Assert.Empty(folder.Context().GetTimelines());
    }

    [Fact]
    public void MalformedLabelCsvIsRefused()
    {
        using var folder = new SessionFolder();
        // A label CSV with this header fails when the track is opened.
        File.WriteAllText(folder.File("l.label"), "Time,Length,Label,Confidence\n0,1,walk,1\n");
        folder.SaveWithTrack("l.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration);

        Assert.Throws<FormatException>(() => folder.Open());
    }

    [Fact]
    public void MalformedLabelXmlGivesNoLabels()
    {
        // Truncated annotation XML yields no labels rather than an exception.
        Assert.Empty(XmlLabelFile.Read(new MemoryStream("<Annotations><Annotation>"u8.ToArray())));
    }

    [Fact]
    public void FixedFrequencyCsvWithTimeColumnIsRefused()
    {
        using var folder = new SessionFolder();
        File.WriteAllText(folder.File("f.csv"), "Time (seconds),x\n0,1\n");
        // A fixed-frequency track at 10 samples per second whose CSV still has a time column is
        // refused, and the error message says why.
        folder.SaveWithTrack("f.csv", PayloadStreamFormats.DataCsv, TimeCodedType.FixedFrequency, 10);

        var error = Assert.Throws<Exception>(() => folder.Open());
        Assert.Contains("cannot contain timestamps", error.Message);
    }

    [Fact]
    public void DataCsvWithNanIsRefused()
    {
        // A NaN value in a data CSV throws `InvalidDataException`.
        Assert.Throws<InvalidDataException>(() => CsvDataFile.Read(new MemoryStream("Time (seconds),x\n0,nan\n"u8.ToArray()), null, out _));
    }
}
