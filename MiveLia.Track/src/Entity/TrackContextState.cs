/*
 * Bit flags for track state, so one value can mark both a needed scan and a missing stream.
 */
using System;

namespace MiveLia.Track.Entity;

[Flags]
public enum TrackContextState
{
    None = 0b000,
    FullPayloadScanNeeded = 0b001,
    PayloadStreamMissing = 0b010,
}
