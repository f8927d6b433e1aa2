// Stand-in for Windows.Media.Capture, Windows.Media.MediaProperties and
// Windows.Devices.Enumeration (Windows SDK): the members the camera list and photo capture use.
// Photos are written to a Stream where Windows takes an IRandomAccessStream.
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;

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

    public sealed class MediaCaptureInitializationSettings
    {
        public MediaFrameSourceGroup? SourceGroup { get; set; }
    }

    /// <summary>There is no camera here, so initializing fails as on a machine without one.</summary>
    public sealed class MediaCapture : IDisposable
    {
        public Task InitializeAsync(MediaCaptureInitializationSettings settings) =>
            Task.FromException(new InvalidOperationException("No capture devices are available."));

        public Task CapturePhotoToStreamAsync(ImageEncodingProperties type, Stream stream) =>
            Task.FromException(new InvalidOperationException("The capture device is not initialized."));

        public void Dispose()
        {
        }
    }
}

namespace Windows.Media.MediaProperties
{
    public sealed class ImageEncodingProperties
    {
        public uint Width { get; set; }
        public uint Height { get; set; }

        public static ImageEncodingProperties CreateJpeg() => new();

        public static ImageEncodingProperties CreatePng() => new();
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        public string Name { get; init; } = string.Empty;
    }
}
