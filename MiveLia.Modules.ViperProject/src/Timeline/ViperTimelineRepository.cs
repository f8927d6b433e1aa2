/*
 * Keeps an in-memory list of track repositories. Each new track entity gets a fresh Guid, and a
 * repository class is chosen from its payload stream format. AddNewTrack creates the entity, wraps
 * it and records it, so Tracks lists every track added through it in insertion order.
 */
using System;
using System.Collections.Generic;
using Brirotra;
using MiveLia.Track.Context;
using MiveLia.Track.Entity;
using MiveLia.Track.Repositories;
using MiveLia.Track.Repositories.TrackRepositories;

namespace MiveLia.Modules.ViperProject.Timeline;

internal class ViperTimelineRepository : IVirtualTimelineRepository
{
    /// <summary>
    /// Populated only by AddNewTrack; nothing in this class removes items.
    /// </summary>
    private readonly List<ITrackRepository> _trackRepositories = new();

    public IEnumerable<ITrackRepository> Tracks => _trackRepositories;

    public ITrackRepository AddNewTrack(
        string name,
        string fileName,
        string payloadStreamFormat,
        TimeCodedType timeCoded,
        Shape shape,
        double? frequency = null)
    {
        var track = CreateTrackEntity(name, fileName, payloadStreamFormat, timeCoded, shape, frequency);

        var trackRepository = GetTrackRepository(track);

        _trackRepositories.Add(trackRepository);

        return trackRepository;
    }

    public ITrackRepository CloneTrack(string sourceTrackFileName, string targetTrackName, string targetTrackFileName, TimeCodedType timeCoded, Shape shape, double? frequency)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Only builds the entity; it is not added to Tracks unless it goes through AddNewTrack.
    /// </summary>
    public ITrackEntity CreateTrackEntity(
        string name,
        string fileName,
        string payloadStreamFormat,
        TimeCodedType timeCoded,
        Shape shape,
        double? frequency = null)
    {
        var trackEntity = new TrackEntity(null)
        {
            Id = Guid.NewGuid(),
            Name = name,
            TimeCoded = timeCoded,
            FileName = fileName,
            PayloadStreamFormat = payloadStreamFormat,
            PayloadMd5 = null,
            Shape = shape,
            Frequency = timeCoded == TimeCodedType.FixedFrequency ? frequency ?? 0 : 0,
        };

        return trackEntity;
    }

    private ITrackRepository GetTrackRepository(ITrackEntity track)
    {
        // Formats are compared exactly and case-sensitively, in this order. Every repository gets
        // its own new DummySessionContext.
        if (track.PayloadStreamFormat == "audiowav") return new WavFileRepository(track, new DummySessionContext(), 1);
        if (track.PayloadStreamFormat == "datacsv") return new CsvDataFileRepository(track, new DummySessionContext());
        if (track.PayloadStreamFormat == "datanpy") return new NumpyDataFileRepository(track, new DummySessionContext());
        if (track.PayloadStreamFormat == "labelcsv") return new CsvLabelFileRepository(track, new DummySessionContext());
        if (track.PayloadStreamFormat == "videomp4") return new VideoFileRepository(track, new DummySessionContext());

        // Any unlisted format, for example "DataCsv", throws here. In that case AddNewTrack fails
        // before adding anything to Tracks.
        throw new ArgumentException();
    }
}
