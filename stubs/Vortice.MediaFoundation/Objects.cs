// Stand-in for the Vortice.MediaFoundation COM wrappers the callers use. None can be created here
// (see MediaFactory), so their members are never reached.
namespace Vortice.MediaFoundation
{
    public abstract class ComObject : IDisposable
    {
        public T QueryInterface<T>() where T : ComObject => throw Result.NotAvailable.ToException();

        /// <summary>
        /// Releases nothing in this stub, unlike the Vortice wrapper, whose Dispose releases the
        /// COM reference it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IMFAttributes : ComObject
    {
        public void Set<T>(Guid key, T value) => throw Result.NotAvailable.ToException();
    }

    public class IMFMediaType : IMFAttributes
    {
        public Guid MajorType => throw Result.NotAvailable.ToException();
    }

    public class IMFSourceReader : ComObject
    {
        public IMFMediaType GetNativeMediaType(int streamIndex, int mediaTypeIndex) => throw Result.NotAvailable.ToException();

        public void SetCurrentMediaType(int streamIndex, IMFMediaType mediaType) => throw Result.NotAvailable.ToException();

        public IMFSample ReadSample(int streamIndex, int controlFlags, out int actualStreamIndex, out SourceReaderFlag streamFlags, out long timestamp) => throw Result.NotAvailable.ToException();
    }

    public class IMFSinkWriter : ComObject
    {
        public int AddStream(IMFMediaType targetMediaType) => throw Result.NotAvailable.ToException();

        public void SetInputMediaType(int streamIndex, IMFMediaType inputMediaType, IMFAttributes encodingParameters) => throw Result.NotAvailable.ToException();

        public void BeginWriting() => throw Result.NotAvailable.ToException();

        public void WriteSample(int streamIndex, IMFSample sample) => throw Result.NotAvailable.ToException();

        public void Finalize() => throw Result.NotAvailable.ToException();
    }

    public class IMFSample : IMFAttributes
    {
        public long SampleTime { get; set; }

        public long SampleDuration { get; set; }

        public IMFMediaBuffer ConvertToContiguousBuffer() => throw Result.NotAvailable.ToException();

        public void AddBuffer(IMFMediaBuffer buffer) => throw Result.NotAvailable.ToException();
    }

    public class IMFMediaBuffer : ComObject
    {
        public int CurrentLength { get; set; }

        public void Lock(out IntPtr buffer, out int maxLength, out int currentLength) => throw Result.NotAvailable.ToException();

        public void Unlock() => throw Result.NotAvailable.ToException();
    }

    public class IMF2DBuffer : ComObject
    {
        public void ContiguousCopyFrom(byte[] source, int sourceLength) => throw Result.NotAvailable.ToException();
    }

    [Flags]
    public enum SourceReaderFlag
    {
        None = 0,
        Error = 1,
        Endofstream = 2
    }

    public enum VideoInterlaceMode
    {
        Unknown = 0,
        Progressive = 2
    }
}
