// Stand-in for Windows.Media.Capture and Windows.Devices.Enumeration (Windows SDK): the members
// the camera list reads.
namespace Windows.Media.Capture
{
    public enum MediaStreamType
    {
        VideoPreview,
        VideoRecord,
        Audio,
        Photo,
        Metadata
    }

    public sealed class MediaCaptureVideoProfileMediaDescription
    {
        public uint Width { get; init; }
        public uint Height { get; init; }
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        public string Name { get; init; } = string.Empty;
    }
}
