/*
 * Exercises TimelineRepository over a session file in a temporary SessionFolder. Tracks are
 * created through AddNewTrack and filled. The session is saved, then reopened through a fresh
 * SessionFileContext, and the tracks are scanned where they ask for it. Each test then checks what
 * survives: names, payload format, labels, intervals, sample counts and the payload hash. Cloning
 * a track and two full save-and-reopen rounds are covered too.
 */
using System.Xml.Linq;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;

namespace Track.Tests;

public class SessionTests
{
    [Fact]
    public void CreateOpenReadAndSaveSession()
    {
        using var folder = new SessionFolder();
        var timeline = new TimelineEntity { Name = "walk" };
        var created = new TimelineRepository(timeline, folder.Context());
        // The returned track is cast to ILabelTrackRepository to reach ReplaceAll. It is stored as
        // label CSV with begin/duration time codes.
        var labels = (ILabelTrackRepository)created.AddNewTrack("labels", "labels.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration, new Shape(1));
        // Labels are (start, duration): "step" covers 0 to 1 and "stop" covers 2 to 2.5, which
        // gives the interval checked below.
        labels.ReplaceAll([Label(0, 1, "step"), Label(2, 0.5, "stop")]);
        created.Save(folder.SessionPath);

        // The saved file has the layout the storage tool's parser reads.
        var track = XDocument.Load(folder.SessionPath).Root!.Element("Timeline")!.Element("Tracks")!.Element("Track")!;
        // The format name is written in lowercase ("labelcsv") in the type attribute, and the
        // payload file name goes into its own element.
        Assert.Equal(("labels", "labelcsv", "labels.label"), (track.Attribute("name")!.Value, track.Attribute("type")!.Value, track.Element("PayloadFile")!.Value));

        // A new context reads the file back, so nothing is carried over from the repository that
        // wrote it.
        var context = folder.Context();
        var session = new TimelineRepository(context.GetTimelines().Single(), context);
        var opened = (ILabelTrackRepository)session.Tracks.Single();
        // Saved without a payload hash, so the track asks for a scan before it is read.
        Assert.True(opened.FullPayloadScanNeeded);
        opened.ScanPayload();
        Assert.False(opened.FullPayloadScanNeeded);
        Assert.Equal(new[] { "step", "stop" }, opened.Read().ToArray().Select(x => x.Value.Text));
        Assert.Equal(TimeInterval.BeginEnd(0, 2.5), opened.TrackInterval);

        opened.TrackName = "renamed";
        // Saving after the scan writes the new name, the label count and a payload hash into the
        // session.
        session.Save(folder.SessionPath);
        var saved = folder.Context().GetTimelines().Single().Tracks.Single();
        // The count is 2 because ReplaceAll stored two labels.
        Assert.Equal(("renamed", 2), (saved.Name, saved.Count));
        Assert.NotNull(saved.PayloadMd5);
    }

    [Fact]
    public void CloneTrackCopiesThePayload()
    {
        using var folder = new SessionFolder();
        var timeline = new TimelineEntity { Name = "s" };
        var repository = new TimelineRepository(timeline, folder.Context());
        var labels = (ILabelTrackRepository)repository.AddNewTrack("a", "a.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration, new Shape(1));
        labels.ReplaceAll([Label(1, 1, "x")]);

        // The source track is named by its payload file name; "b" and "b.label" are the new
        // track's name and file.
        var clone = (ILabelTrackRepository)repository.CloneTrack("a.label", "b", "b.label", TimeCodedType.TimestampBeginDuration, new Shape(1), null);

        Assert.Equal("x", clone.Read()[0].Value.Text);
        // The clone is added to the same timeline entity, beside the original.
        Assert.Equal(2, timeline.Tracks.Count);
    }

    [Fact]
    public void EveryTrackKeepsItsSamplesOverTwoSaves()
    {
        using var folder = new SessionFolder();
        var session = new TimelineRepository(new TimelineEntity { Name = "s" }, folder.Context());
        ((ITimeCodedDataTrackRepository)session.AddNewTrack("c", "c.csv", PayloadStreamFormats.DataCsv, TimeCodedType.TimestampBegin, new Shape(1))).CreatePayload([new(0, 0, [1f]), new(1, 0, [2f])]);
        ((IFrequencyDataTrackRepository)session.AddNewTrack("w", "w.wav", PayloadStreamFormats.AudioWav, TimeCodedType.FixedFrequency, new Shape(1), 8000)).CreatePayload([[0.5f], [0f]]);
        ((IFrequencyDataTrackRepository)session.AddNewTrack("n", "n.npy", PayloadStreamFormats.DataNpy, TimeCodedType.FixedFrequency, new Shape(1), 4)).CreatePayload([[1f], [2f]]);
        // The scan runs before the label track is added, so only the data tracks are scanned here.
        foreach (var track in session.Tracks) track.ScanPayload();
        ((ILabelTrackRepository)session.AddNewTrack("l", "l.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration, new Shape(1))).ReplaceAll([Label(0, 1, "a"), Label(1, 1, "b")]);

        // Two rounds check that a session reopened from disk saves back without losing samples.
        for (var round = 0; round < 2; round++)
        {
            session.Save(folder.SessionPath);
            // OpenSession scans every track that reports FullPayloadScanNeeded before it is read.
            session = folder.OpenSession();
            // Each repository kind reports its sample count its own way; any other type maps to -1
            // and fails the comparison.
            Assert.Equal(new[] { 2, 2, 2, 2 }, session.Tracks.Select(track => track switch
            {
                ITimeCodedDataTrackRepository x => x.Read(0, x.SampleCount).Length,
                IFrequencyDataTrackRepository x => x.Read(0, x.SampleCount).Length,
                ILabelTrackRepository x => x.Read().Length,
                _ => -1,
            }));
        }
    }

    /// <summary>
    /// Builds a label whose model carries the same start, duration and text, with confidence 0.9.
    /// </summary>
    private static TimeCoded<ILabelPrimitive> Label(double start, double duration, string text) =>
        new(start, duration, new MiveLia.Track.Io.LabelModel(text, start, duration, 0.9, ""));
}
