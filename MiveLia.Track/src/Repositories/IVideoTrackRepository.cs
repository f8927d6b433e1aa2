/*
 * File-backed video track exposing its source URI, its rotation and a settable time offset.
 */
using System;

namespace MiveLia.Track.Repositories;

public interface IVideoTrackRepository : ILocalTrackRepository
{
    RotationAngle Orientation { get; }

    Uri GetVideoSource();

    TimeSpan Offset { get; set; }
}
