// Stand-in for Windows.Media.Capture.Frames (Windows SDK): the camera source groups of this
// machine. There is no Windows camera stack here, so no cameras are found.
using Windows.Devices.Enumeration;

namespace Windows.Media.Capture.Frames;

public sealed class MediaFrameSourceGroup
{
    private MediaFrameSourceGroup()
    {
    }

    public IReadOnlyList<MediaFrameSourceInfo> SourceInfos { get; } = [];

    /// <summary>Finds the camera source groups: none on this machine.</summary>
    public static Task<IReadOnlyList<MediaFrameSourceGroup>> FindAllAsync() =>
        Task.FromResult<IReadOnlyList<MediaFrameSourceGroup>>([]);
}

public sealed class MediaFrameSourceInfo
{
    public string Id { get; init; } = string.Empty;
    public MediaStreamType MediaStreamType { get; init; }
    public MediaFrameSourceKind SourceKind { get; init; }
    public DeviceInformation DeviceInformation { get; init; } = new();
    public IReadOnlyList<MediaCaptureVideoProfileMediaDescription> VideoProfileMediaDescription { get; init; } = [];
}

public enum MediaFrameSourceKind
{
    Custom,
    Color,
    Infrared,
    Depth,
    Audio,
    Image,
    Metadata
}
