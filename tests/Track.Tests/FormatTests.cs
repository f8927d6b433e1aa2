/*
 * Checks that each payload format survives a trip through a saved session. A test usually writes a
 * payload file into a temporary SessionFolder and saves a one-track session that points at it. It
 * then reopens the session and reads back counts, shapes, intervals and samples through the track
 * repositories. A few tests skip the session and build a repository straight from a TrackEntity,
 * while the label XML tests use only a memory stream and the MP4 test uses bytes made by
 * MinimalMp4.
 */
using System.Globalization;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Io;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;
using NAudio.Wave;

namespace Track.Tests;

public class FormatTests
{
    [Fact]
    public void TimestampedCsvData()
    {
        using var folder = new SessionFolder();
        // Three rows at 0, 0.5 and 1 s, with two value columns after the time column.
        File.WriteAllText(folder.File("data.csv"), "Time (seconds),x,y\n0,1,2\n0.5,3,4\n1,5,6\n");
        folder.SaveWithTrack("data.csv", PayloadStreamFormats.DataCsv, TimeCodedType.TimestampBegin);

        var track = (ITimeCodedDataTrackRepository)folder.Open().Single();

        Assert.Equal(3, track.SampleCount);
        Assert.Equal(new[] { "x", "y" }, track.Shape.Single().IndexNames);
        // A window from zero to 0.6 s covers the rows at 0 and 0.5 s but not the one at 1 s, so
        // two samples come back.
        Assert.Equal(2, track.Read(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)).Length);
        // Index 2 with a count of 1 picks the third row, whose values are 5 and 6.
        Assert.Equal(new float[] { 5, 6 }, track.Read(2, 1)[0].Value);
        // The mean is taken over every value of every row: (1 + 2 + 3 + 4 + 5 + 6) / 6 = 3.5.
        Assert.Equal(3.5, track.Statistics.Mean);
    }

    [Fact]
    public void TimestampedCsvShiftedAndSavedBeforeAnyRead()
    {
        using var folder = new SessionFolder();
        File.WriteAllText(folder.File("data.csv"), "Time (seconds),x\n0,1\n0.5,3\n");
        var entity = new TrackEntity(new TimelineEntity()) { FileName = "data.csv", TimeCoded = TimeCodedType.TimestampBegin, Shape = Shape.FromTuple((1, "", ["x"])) };

        var track = new CsvDataFileRepository(entity, folder.Context());
        // The offset is changed and written before the payload was ever read.
        track.AdjustOffset(TimeSpan.FromSeconds(1));
        track.WritePayload();

        // A second repository over the same entity must see the file's times of 0 and 0.5 s moved
        // by one second.
        Assert.Equal(new[] { 1.0, 1.5 }, new CsvDataFileRepository(entity, folder.Context()).Read(0, 2).ToArray().Select(x => x.Begin));
    }

    [Fact]
    public void FixedFrequencyCsvWrittenAndReadBack()
    {
        using var folder = new SessionFolder();
        var timeline = new TimelineEntity();
        var entity = new TrackEntity(timeline) { FileName = "f.csv", TimeCoded = TimeCodedType.FixedFrequency, Frequency = 10, Offset = TimeSpan.FromSeconds(0.5), Shape = new Shape(2) };
        // Twenty frames of (i, -i) are written.
        new FixedFrequencyCsvDataFileRepository(entity, folder.Context()).CreatePayload(Enumerable.Range(0, 20).Select(i => new float[] { i, -i }));
        folder.SaveWithTrack("f.csv", PayloadStreamFormats.DataCsv, TimeCodedType.FixedFrequency, 10);

        var track = (IFrequencyDataTrackRepository)folder.Open().Single();

        // At 10 Hz, twenty frames span 2 s. Frame 5 holds (5, -5).
        Assert.Equal(20, track.SampleCount);
        Assert.Equal(TimeSpan.FromSeconds(2), track.TrackInterval.Length);
        Assert.Equal(new float[] { 5, -5 }, track.Read(5, 1)[0]);
    }

    [Fact]
    public void WavWrittenAndReadBack()
    {
        using var folder = new SessionFolder();
        var entity = new TrackEntity(new TimelineEntity()) { FileName = "a.wav", TimeCoded = TimeCodedType.FixedFrequency, Frequency = 8000 };
        // The writer is disposed before the session is saved, so the WAV file is complete when it
        // is reopened.
        using (var writer = new WavFileRepository(entity, folder.Context()))
            writer.CreatePayload([[0.5f], [-0.25f], [0f]], WaveFormatEncoding.Pcm);
        folder.SaveWithTrack("a.wav", PayloadStreamFormats.AudioWav, TimeCodedType.FixedFrequency);

        using var track = (WavFileRepository)folder.Open().Single();

        // Three mono frames are read back at the entity's 8000 Hz, and the single channel is named
        // Mono.
        Assert.Equal((8000d, 3), (track.Frequency, track.SampleCount));
        Assert.Equal("Mono", track.Shape.Single().IndexNames.Single());
        Assert.Equal(new[] { 0.5f, -0.25f }, track.Read(0, 2).ToArray().Select(x => x[0]));
    }

    [Fact]
    public void NpyWrittenAndReadBack()
    {
        using var folder = new SessionFolder();
        var entity = new TrackEntity(new TimelineEntity()) { FileName = "d.npy", TimeCoded = TimeCodedType.FixedFrequency, Frequency = 4, Shape = new Shape(3) };
        new NumpyDataFileRepository(entity, folder.Context()).CreatePayload(Enumerable.Range(0, 8).Select(i => new float[] { i, i * 2, i * 3 }));
        // The first six bytes must be the NPY format's magic string.
        Assert.Equal("\u0093NUMPY", System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(folder.File("d.npy")), 0, 6));
        folder.SaveWithTrack("d.npy", PayloadStreamFormats.DataNpy, TimeCodedType.FixedFrequency, 4);

        var track = (IFrequencyDataTrackRepository)folder.Open().Single();

        // At 4 Hz, eight frames span 2 s.
        Assert.Equal((8, 3), (track.SampleCount, track.Shape.Flat));
        Assert.Equal(TimeSpan.FromSeconds(2), track.TrackInterval.Length);
        // Only index 7 exists from position 7 on, so a count of 5 still yields just the last
        // frame, (7, 14, 21).
        Assert.Equal(new float[] { 7, 14, 21 }, track.Read(7, 5).ToArray().Single());
    }

    [Fact]
    public void LabelCsvHistogram()
    {
        using var folder = new SessionFolder();
        using (var stream = File.Create(folder.File("l.label")))
            CsvLabelFile.Write(stream, [new LabelModel("walk", 0, 1, 1, ""), new LabelModel("run", 1, 2, 0.5, "c"), new LabelModel("walk", 3, 1, 1, "")]);
        folder.SaveWithTrack("l.label", PayloadStreamFormats.LabelCsv, TimeCodedType.TimestampBeginDuration);

        var track = (CsvLabelFileRepository)folder.Open().Single();

        Assert.Equal(3, track.SampleCount);
        // The two walk labels of one second each add up to a count of 2 and a total of 2 s.
        Assert.Equal(new LabelStats(2, TimeSpan.FromSeconds(2)), track.LabelsHistogram["walk"]);
        Assert.Equal(2, track.Shape.Flat);
        Assert.Equal("c", track.Read(1, 1)[0].Value.Comment);
    }

    [Fact]
    public void LabelXmlWithAndWithoutBox()
    {
        using var stream = new MemoryStream();
        // Written on a machine whose decimal separator is a comma.
        var culture = CultureInfo.CurrentCulture;
        // The culture is switched only while writing, and the finally block restores it so other
        // tests are not affected.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            XmlLabelFile.Write(stream, [new BoundingBoxLabelModel("cat", 1, "", 0.5, 0.25, 0.2, 0.1), new ImageLabel("dog", 1, "")]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        stream.Position = 0;

        // Reading happens back in the original culture, so 0.5 and the other box numbers only
        // round-trip if the writer does not follow the comma culture.
        var labels = XmlLabelFile.Read(stream).ToList();

        var box = Assert.IsAssignableFrom<IBoundingBoxLabel>(labels[0]);
        Assert.Equal(("cat", 0.5, 0.25, 0.2, 0.1), (box.Text, box.X, box.Y, box.Width, box.Height));
        Assert.False(labels[1] is IBoundingBoxLabel);
        Assert.Equal("dog", labels[1].Text);
    }

    [Fact]
    public void LabelXmlKeepsConfidenceAndComment()
    {
        using var stream = new MemoryStream();
        XmlLabelFile.Write(stream, [new BoundingBoxLabelModel("cat", 0.75, "half hidden", 0.5, 0.25, 0.2, 0.1), new ImageLabel("dog", 0.5, "far")]);
        stream.Position = 0;

        var labels = XmlLabelFile.Read(stream).ToList();

        Assert.Equal((0.75, "half hidden"), (labels[0].Confidence, labels[0].Comment));
        Assert.Equal((0.5, "far"), (labels[1].Confidence, labels[1].Comment));
    }

    [Fact]
    public void VideoDurationSetsTrackLength()
    {
        using var folder = new SessionFolder();
        File.WriteAllBytes(folder.File("v.mp4"), MinimalMp4(timescale: 1000, duration: 2500));
        folder.SaveWithTrack("v.mp4", PayloadStreamFormats.VideoMp4, TimeCodedType.OnlyOffset);

        var track = (IVideoTrackRepository)folder.Open().Single();

        Assert.Equal(TimeSpan.FromSeconds(2.5), track.TrackInterval.Length);
        Assert.Equal(folder.File("v.mp4"), track.GetVideoSource().LocalPath);
    }

    /// <summary>An MP4 holding only its file type and a movie header with the duration.</summary>
    private static byte[] MinimalMp4(int timescale, int duration)
    {
        // Writes a 32-bit value with its most significant byte first, as MP4 boxes require.
        static byte[] BigEndian(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
        static byte[] Box(string type, params byte[][] content)
        {
            var body = content.SelectMany(x => x).ToArray();
            // The box size counts its 8-byte header, 4 bytes of size and 4 of type, on top of the
            // body.
            return [.. BigEndian(body.Length + 8), .. System.Text.Encoding.ASCII.GetBytes(type), .. body];
        }

        // In mvhd, 12 zero bytes cover the version, flags and two times. Timescale and duration
        // follow, then a rate of 1.0 and a volume of 1.0. The 70 zero bytes fill the reserved,
        // matrix and predefined fields before the next track id. 2500 / 1000 gives 2.5 s.
        var header = Box("mvhd", new byte[12], BigEndian(timescale), BigEndian(duration), BigEndian(0x10000), [1, 0], new byte[70], BigEndian(1));
        // The ftyp box holds the major brand isom, a minor version of 512 and the compatible
        // brands isom and mp41.
        return [.. Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom"), BigEndian(512), System.Text.Encoding.ASCII.GetBytes("isommp41")), .. Box("moov", header)];
    }
}
