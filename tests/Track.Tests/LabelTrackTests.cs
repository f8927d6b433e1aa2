/*
 * Checks that a label track fed per-frame class scores with (begin, end) times turns them into
 * labels. Runs of frames led by the same class merge into one label spanning the first begin to
 * the last end. Class 0 ("unlabeled") produces no label. A class with no index name is labelled by
 * its number. Labels are read after UiRefresh, once every packet has been added.
 */
using Brirotra;
using MiveLia.Modules.LabelTrack.Unit;
using MiveLia.Track.Repositories;

namespace Track.Tests;

public class LabelTrackTests
{
    [Fact]
    public void ClassScoresWithTimesGiveLabelsOfTheTopClassFromBeginToEnd()
    {
        var repository = new ViperLabelTrackRepository(Shape.FromTuple((3, "class", ["unlabeled", "walk", "run"])), "labels");
        // The packets of a label track: each frame's (begin, end) and its class scores.
        repository.AddData([0.9f, 0.05f, 0.05f], [0, 0.5f]);
        // Walk leads this frame and the next, so together they give one label ("walk", 0.5, 1.5).
        repository.AddData([0.1f, 0.8f, 0.1f], [0.5f, 1]);
        repository.AddData([0.1f, 0.7f, 0.2f], [1, 1.5f]);
        // Run leads only this frame, giving ("run", 1.5, 2.0). The last frame returns to unlabeled
        // and adds nothing.
        repository.AddData([0.1f, 0.2f, 0.7f], [1.5f, 2]);
        repository.AddData([0.9f, 0.05f, 0.05f], [2, 2.5f]);
        repository.UiRefresh();

        // Each sample's Value is cast to IVirtualLabel to reach its Text, Start and End.
        var labels = repository.Read(0, repository.SampleCount).ToArray().Select(x => (IVirtualLabel)x.Value);
        Assert.Equal([("walk", 0.5, 1.5), ("run", 1.5, 2.0)], labels.Select(l => (l.Text, l.Start, l.End)));
    }

    [Fact]
    public void ClassesWithoutIndexNamesAreLabelledByTheirNumber()
    {
        // The shape declares three classes but names only two, so class 2 has no index name.
        var repository = new ViperLabelTrackRepository(Shape.FromTuple((3, "class", ["unlabeled", "walk"])), "labels");
        repository.AddData([0.1f, 0.1f, 0.8f], [0, 0.5f]);
        repository.AddData([0.1f, 0.1f, 0.7f], [0.5f, 1]);
        // Walk leads but stays below the enter threshold, so only the open label is checked.
        repository.AddData([0.3f, 0.4f, 0.3f], [1, 1.5f]);
        repository.UiRefresh();

        var labels = repository.Read(0, repository.SampleCount).ToArray().Select(x => (IVirtualLabel)x.Value);
        // Class 2 leads the first two frames, 0 to 1.0, and its label carries the text "2". The
        // third frame starts no label.
        Assert.Equal([("2", 0.0, 1.0)], labels.Select(l => (l.Text, l.Start, l.End)));
    }
}
