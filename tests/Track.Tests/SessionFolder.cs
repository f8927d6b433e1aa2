using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;

namespace Track.Tests;

/// <summary>A session file in a fresh temporary folder, deleted after the test.</summary>
public sealed class SessionFolder : IDisposable
{
    public string Directory { get; } = System.IO.Directory.CreateTempSubdirectory("track-tests").FullName;

    public string SessionPath => Path.Combine(Directory, "session.imsession");

    public string File(string name) => Path.Combine(Directory, name);

    public SessionFileContext Context() => new(SessionPath) { WriteLegacy = true };

    public List<ITrackRepository> Open() => OpenSession().Tracks.ToList();

    /// <summary>Opens the saved session as the Track Viewer does, scanning tracks that ask for it.</summary>
    public TimelineRepository OpenSession()
    {
        var context = Context();
        var repository = new TimelineRepository(context.GetTimelines().Single(), context);
        foreach (var track in repository.Tracks.Where(x => x.FullPayloadScanNeeded))
            track.ScanPayload();
        return repository;
    }

    /// <summary>Saves a session holding one local track for a payload file.</summary>
    public void SaveWithTrack(string fileName, string format, TimeCodedType timeCoded, double frequency = 0)
    {
        var timeline = new TimelineEntity { Name = "session" };
        timeline.Tracks.Add(new TrackEntity(timeline)
        {
            Name = Path.GetFileNameWithoutExtension(fileName), FileName = fileName, PayloadStreamFormat = format,
            TimeCoded = timeCoded, Frequency = frequency, Shape = new Brirotra.Shape(),
        });
        Context().UpdateTimeline(timeline);
    }

    public void Dispose() => System.IO.Directory.Delete(Directory, true);
}
