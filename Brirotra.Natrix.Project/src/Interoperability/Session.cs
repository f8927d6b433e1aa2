using System;
using System.Collections.Generic;
using Brirotra.Natrix.Project;
using MiveLia.Track.Entity;

namespace Brirotra.Natrix.Interoperability
{
    using Shape = Drarelix.Natrix.Object.Shape;

    /// <summary>
    /// One session of a labeled database: its session file, the data and label tracks chosen from
    /// it, their files and the statistics read from the database file.
    /// </summary>
    public class Session
    {
        public string Name { get; }

        public string SessionFilePath { get; }

        public ITrackEntity DataTrack { get; }

        public IReadOnlyList<ITrackEntity> AvailableDataTracks { get; }

        public string DataFilePath { get; set; }

        public DateTime DataFileLastModified { get; }

        public ITrackEntity LabelTrack { get; }

        public IReadOnlyList<ITrackEntity> AvailableLabelTracks { get; }

        public string LabelFilePath { get; set; }

        public DateTime LabelFileLastModified { get; }

        public Guid SessionId { get; }

        public Guid OriginalSessionId { get; }

        public bool OwnerLocked { get; }

        public Dictionary<Guid, CustomColumnValue> CustomColumnValueByColumnId { get; }

        public SessionTags Tags { get; set; }

        /// <summary>
        /// The part of the data file that the session covers.
        /// </summary>
        public ValueRange DataRange { get; set; }

        public uint SampleRate { get; set; }

        public uint LabelSampleRate { get; set; }

        public Shape Shape { get; set; }

        public Shape LabelShape { get; set; }

        public SymbolHistogram Histogram { get; } = new SymbolHistogram();

        public Session(string name, string sessionFilePath, ITrackEntity dataTrack, List<ITrackEntity> availableDataTracks, string dataFilePath, DateTime dataFileLastModified,
            ITrackEntity labelTrack, List<ITrackEntity> availableLabelTracks, string labelFilePath, DateTime labelFileLastModified,
            Guid sessionId, Guid originalSessionId, bool ownerLocked, Dictionary<Guid, CustomColumnValue> customColumnValueByColumnId)
        {
            Name = name;
            SessionFilePath = sessionFilePath;
            DataTrack = dataTrack;
            AvailableDataTracks = availableDataTracks;
            DataFilePath = dataFilePath;
            DataFileLastModified = dataFileLastModified;
            LabelTrack = labelTrack;
            AvailableLabelTracks = availableLabelTracks;
            LabelFilePath = labelFilePath;
            LabelFileLastModified = labelFileLastModified;
            SessionId = sessionId;
            OriginalSessionId = originalSessionId;
            OwnerLocked = ownerLocked;
            CustomColumnValueByColumnId = customColumnValueByColumnId;
        }

        /// <summary>
        /// True when both data ranges share some time; ranges that only touch do not overlap.
        /// </summary>
        public bool IsOverlapping(Session other)
        {
            return DataRange.Begin < other.DataRange.End && other.DataRange.Begin < DataRange.End;
        }
    }
}
