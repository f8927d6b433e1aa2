// Stand-in for Vortice.MediaFoundation (Windows Media Foundation bindings): the members the H.264
// writer of the live video unit calls. Media Foundation exists only on Windows, so MFStartup
// fails here and nothing is encoded.
namespace Vortice.MediaFoundation
{
    /// <summary>An HRESULT.</summary>
    public readonly record struct Result(int Code)
    {
        public bool Failure => Code < 0;

        public void CheckError()
        {
            if (Failure)
                throw new PlatformNotSupportedException($"Media Foundation is not available (HRESULT 0x{Code:X8}).");
        }
    }

    public enum VideoInterlaceMode : uint
    {
        Progressive = 2,
    }

    public static class MediaTypeAttributeKeys
    {
        public static readonly Guid MajorType = new("48eba18e-f8c9-4687-bf11-0a74c9f96a8f");
        public static readonly Guid Subtype = new("f7e34c9a-42e8-4714-b74b-cb29d72c35e5");
        public static readonly Guid AvgBitrate = new("20332624-fb0d-4d9e-bd0d-cbf6786c102e");
        public static readonly Guid InterlaceMode = new("e2724bb8-e676-4806-b4b2-a8d6efb44ccd");
        public static readonly Guid FrameSize = new("1652c33d-d6b2-4012-b834-72030849a37d");
        public static readonly Guid FrameRate = new("c459a2e8-3d2c-4e44-b132-fee5156c7bb0");
        public static readonly Guid PixelAspectRatio = new("c6376a1e-8d0a-4027-be45-6d9a0ad39bb6");
    }

    public static class MediaTypeGuids
    {
        public static readonly Guid Video = new("73646976-0000-0010-8000-00aa00389b71");
    }

    public static class VideoFormatGuids
    {
        public static readonly Guid H264 = new("34363248-0000-0010-8000-00aa00389b71");
        public static readonly Guid Rgb24 = new("00000014-0000-0010-8000-00aa00389b71");
    }

    public static class TranscodeAttributeKeys
    {
        public static readonly Guid TranscodeContainertype = new("150ff23f-4abc-478b-ac4f-e1916fba1cca");
    }

    public static class TranscodeContainerTypeGuids
    {
        public static readonly Guid Mpeg4 = new("dc6cd05d-b9d0-40ef-bd35-fa622c1ab28a");
    }

    public static class SinkWriterAttributeKeys
    {
        public static readonly Guid ReadwriteEnableHardwareTransforms = new("a634a91c-822b-41b9-a494-4de4643612b0");
    }

    public interface IMFAttributes : IDisposable
    {
        void Set(Guid key, Guid value);
        void Set(Guid key, float value);
        void Set(Guid key, uint value);
        void Set(Guid key, bool value);
    }

    public interface IMFMediaType : IMFAttributes
    {
    }

    public interface IMFMediaBuffer : IDisposable
    {
        int CurrentLength { get; set; }
        T QueryInterface<T>() where T : IDisposable;
    }

    public interface IMF2DBuffer : IDisposable
    {
        void ContiguousCopyFrom(byte[] source, int length);
    }

    public interface IMFSample : IMFAttributes
    {
        long SampleTime { get; set; }
        long SampleDuration { get; set; }
        void AddBuffer(IMFMediaBuffer buffer);
    }

    public interface IMFSinkWriter : IDisposable
    {
        int AddStream(IMFMediaType targetMediaType);
        void SetInputMediaType(int streamIndex, IMFMediaType inputMediaType, IMFAttributes encodingParameters);
        void BeginWriting();
        void WriteSample(int streamIndex, IMFSample sample);
        void Finalize();
    }

    public static class MediaFactory
    {
        private const int NotImplemented = unchecked((int)0x80004001);

        /// <summary>Fails: there is no Media Foundation on this machine.</summary>
        public static Result MFStartup(bool useLightVersion) => new(NotImplemented);

        public static IMFMediaType MFCreateMediaType() => throw new PlatformNotSupportedException();

        public static IMFAttributes MFCreateAttributes(int initialSize) => throw new PlatformNotSupportedException();

        public static void MFSetAttributeSize(IMFAttributes attributes, Guid key, uint width, uint height) => throw new PlatformNotSupportedException();

        public static void MFSetAttributeRatio(IMFAttributes attributes, Guid key, uint numerator, uint denominator) => throw new PlatformNotSupportedException();

        public static IMFSinkWriter MFCreateSinkWriterFromURL(string outputUrl, object byteStream, IMFAttributes attributes) => throw new PlatformNotSupportedException();

        public static IMFMediaBuffer MFCreate2DMediaBuffer(int width, int height, int fourCC, bool bottomUp) => throw new PlatformNotSupportedException();

        public static IMFSample MFCreateSample() => throw new PlatformNotSupportedException();
    }
}
