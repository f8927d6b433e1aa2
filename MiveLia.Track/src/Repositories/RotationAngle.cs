/*
 * Video rotation in quarter turns, where each member's value equals its angle in degrees.
 */
namespace MiveLia.Track.Repositories;

public enum RotationAngle : uint
{
    Rotation0 = 0,
    Rotation90 = 90,
    Rotation180 = 180,
    Rotation270 = 270
}
