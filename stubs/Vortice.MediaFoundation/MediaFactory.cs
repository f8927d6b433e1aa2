// Stand-in for Vortice.MediaFoundation's MediaFactory: a device stand-in. Media Foundation is a
// Windows component, so starting it fails here and no media object is ever created.
namespace Vortice.MediaFoundation
{
    public static class MediaFactory
    {
        /// <summary>
        /// Fails: Media Foundation is not present on this machine.
        /// </summary>
        public static Result MFStartup(bool useLightVersion = false) => Result.NotAvailable;

        public static Result MFShutdown() => Result.Ok;

        public static IMFAttributes MFCreateAttributes(int initialSize = 0) => throw Result.NotAvailable.ToException();

        public static IMFMediaType MFCreateMediaType() => throw Result.NotAvailable.ToException();

        public static IMFSourceReader MFCreateSourceReaderFromURL(string url, IMFAttributes attributes) => throw Result.NotAvailable.ToException();

        public static IMFSinkWriter MFCreateSinkWriterFromURL(string url, object byteStream, IMFAttributes attributes) => throw Result.NotAvailable.ToException();

        public static IMFMediaBuffer MFCreate2DMediaBuffer(int width, int height, int fourCC, bool bottomUp) => throw Result.NotAvailable.ToException();

        public static IMFSample MFCreateSample() => throw Result.NotAvailable.ToException();

        public static void MFSetAttributeSize(IMFAttributes attributes, Guid key, uint width, uint height) => throw Result.NotAvailable.ToException();

        public static void MFSetAttributeRatio(IMFAttributes attributes, Guid key, uint numerator, uint denominator) => throw Result.NotAvailable.ToException();
    }

    /// <summary>
    /// Stand-in for SharpGen's Result: an HRESULT code.
    /// </summary>
    public readonly record struct Result(int Code)
    {
        public static readonly Result Ok = new(0);

        /// <summary>
        /// MF_E_PLATFORM_NOT_INITIALIZED.
        /// </summary>
        public static readonly Result NotAvailable = new(unchecked((int)0xC00D36B0));

        public bool Failure => Code < 0;

        public void CheckError()
        {
            if (Failure)
            {
                throw ToException();
            }
        }

        public Exception ToException() => new PlatformNotSupportedException($"Media Foundation is not available on this machine (0x{Code:X8}).");
    }
}
