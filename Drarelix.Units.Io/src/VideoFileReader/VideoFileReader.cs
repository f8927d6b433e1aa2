/*
 * Decodes the video track of a file with Media Foundation on a dedicated worker thread and writes
 * each frame's pixel bytes to a pipe stream. It also reports a file's frame size, rate and pixel
 * shape from Windows Shell properties. InitializeAsync captures the path, expected frame size,
 * output stream and grayscale flag. StartAsync launches the worker, which reads samples until end
 * of stream or cancellation. StopWriteAsync and the worker's cleanup both detach the stream under
 * _streamLock, so whichever gets there first disposes it and the other finds null.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brirotra;
using Vortice.MediaFoundation;
using Path = System.IO.Path;

namespace Drarelix.Units.Io.VideoFileReader
{
    public class VideoFileReader : IInterop
    {
        public static readonly ParameterId FilePath = new("file_path");
        public static readonly ParameterId DataPipe = new("data_pipe");
        public static readonly ParameterId OutputFormat = new("output_format");
        public static readonly ParameterId DataCount = new("data_count");

        private Stream? _stream;
        /// <summary>
        /// Guards _stream between the worker's writes and its disposal by StopWriteAsync or by the
        /// worker's own cleanup.
        /// </summary>
        private readonly object _streamLock = new();
        private CancellationTokenSource? _cancellationTokenSource;
        private string? _filePath;
        private bool _isGrayscale;
        private int _dataSize;

        public Task InitializeAsync(IInteropContext context)
        {
            _filePath = context.GetParameterValue<string>(FilePath);
            _dataSize = context.GetParameterValue<int>(DataCount);
            _stream = context.GetParameterValue<Stream>(DataPipe);
            // Grayscale only when output_format is present and equals "g8"; any other or missing
            // value selects RGB output.
            _isGrayscale = context.TryGetParameterValue(OutputFormat, out string? pixelFormat) && pixelFormat == "g8";

            _cancellationTokenSource = new CancellationTokenSource();

            return Task.CompletedTask;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            var thread = new Thread(RunThread);
            thread.IsBackground = true;
            thread.Name = "VideoFileReader Worker";
            // Media Foundation is started and used entirely on this thread, which is set to the
            // multithreaded apartment before it starts.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            
            return Task.CompletedTask;
        }

        private void RunThread(object? obj)
        {
            try
            {
                MediaFactory.MFStartup().CheckError();
                
                using var sourceReaderAttribute = MediaFactory.MFCreateAttributes();
                sourceReaderAttribute.Set(SourceReaderAttributeKeys.EnableAdvancedVideoProcessing, true);
                sourceReaderAttribute.Set(SinkWriterAttributeKeys.ReadwriteEnableHardwareTransforms, true);

                using var videoFile = MediaFactory.MFCreateSourceReaderFromURL(_filePath!, sourceReaderAttribute);

                // Tries stream indexes from 0 upward and configures the first whose native type is
                // video. It requests NV12 for grayscale (a full-size luma plane followed by
                // half-size chroma) or 24-bit RGB otherwise, and streamIndex is then reused for
                // reading.
                var streamIndex = 0;
                for (; ; streamIndex++)
                {
                    using var nativeMediaType = videoFile.GetNativeMediaType(streamIndex, 0);
                    if (nativeMediaType.MajorType != MediaTypeGuids.Video)
                    {
                        continue;
                    }

                    using var outMediaType = MediaFactory.MFCreateMediaType();
                    outMediaType.Set(MediaTypeAttributeKeys.MajorType, MediaTypeGuids.Video);

                    outMediaType.Set(MediaTypeAttributeKeys.Subtype,
                        _isGrayscale ? VideoFormatGuids.NV12 : VideoFormatGuids.Rgb24);

                    videoFile.SetCurrentMediaType(streamIndex, outMediaType);

                    break;
                }

                if (videoFile == null)
                {
                    throw new Exception("could not read file");
                }
                    
                SourceReaderFlag flags;
                do
                {
                    // A null sample carries no frame data and is skipped. Cancellation is checked
                    // after each read, and otherwise the loop ends on the end-of-stream flag.
                    var result = videoFile.ReadSample(streamIndex, 0, out _, out flags,
                        out _);

                    if (result != null)
                    {
                        WriteSampleToStream(result);
                        result.Dispose();
                    }

                    if (_cancellationTokenSource!.IsCancellationRequested)
                    {
                        break;
                    }
                } while (!flags.HasFlag(SourceReaderFlag.Endofstream));
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, since nothing awaits this thread; the finally
                // block still releases the stream and Media Foundation.
                System.Diagnostics.Trace.TraceError("VideoFileReader worker failed: " + e);
            }
            finally
            {
                lock (_streamLock)
                {
                    _stream?.Dispose();
                    _stream = null;
                }
                
                // Pairs the MFStartup call at the top of the worker.
                MediaFactory.MFShutdown();
            }
        }

        private unsafe void WriteSampleToStream(IMFSample sample)
        {
            using var buffer = sample.ConvertToContiguousBuffer();

            buffer.Lock(out var pointer, out _, out var currentLength);

            // Frames of any other length are dropped. For NV12 the buffer is 1.5 times the luma
            // size, and only its first _dataSize bytes, the luma plane, are written: with a
            // data_count of 307200, a 460800-byte buffer passes and 307200 bytes go out.
            if (currentLength == _dataSize || (_isGrayscale && currentLength == (int)(1.5 * _dataSize)))
            {
                var span = new ReadOnlySpan<byte>(pointer.ToPointer(), _dataSize);
                lock (_streamLock)
                {
                    _stream?.Write(span);
                }
            }

            // Reached whether or not the frame passed the length check.
            buffer.Unlock();
        }

        public async Task StopWriteAsync()
        {
            await _cancellationTokenSource!.CancelAsync();
            
            Stream? stream;
            lock (_streamLock)
            {
                stream = _stream;
                _stream = null;
            }
            
            if (stream != null)
            {
                // The field is cleared under the lock, so the worker cannot be writing to this
                // stream while it is disposed and skips later writes.
                await stream.DisposeAsync();
            }
        }

        public static ValueCollection GetShapeAndFps(string filePath, string type)
        {
            // Forward slashes are turned into the platform separator before the Shell parses the
            // path.
            var properties = Microsoft.WindowsAPICodePack.Shell.ShellObject
                .FromParsingName(filePath?.Replace('/', Path.DirectorySeparatorChar))?.Properties?.System;
            if (properties == null)
            {
                throw new FileFormatException("Could not parse file " + filePath);
            }

            var fpsMilli = properties.Video.FrameRate?.Value ??
                           throw new FileFormatException("Could not parse frame rate for file: " + filePath);

            var width = properties.Video.FrameWidth?.Value ??
                        throw new FileFormatException("Could not parse frame width for file: " + filePath);

            var height = properties.Video.FrameHeight?.Value ??
                         throw new FileFormatException("Could not parse frame height for file: " + filePath);

            // The frame-rate value is scaled down by 1000, so 29970 becomes 29.97.
            var fps = fpsMilli / 1000.0;
            var h = (int)height;
            var w = (int)width;

            // "g8" yields a two-dimensional Height×Width shape. "bgr8" adds a three-entry Color
            // axis labelled Blue, Green, Red, and any other type gets the same axis labelled Red,
            // Green, Blue.
            var shape = type switch
            {
                "g8" => new Shape(
                    new Dimension(h, "Height"),
                    new Dimension(w, "Width")
                ),
                "bgr8" => new Shape(
                    new Dimension(h, "Height"),
                    new Dimension(w, "Width"),
                    new Dimension(3, "Color", ImmutableList.Create("Blue", "Green", "Red"))
                ),
                _ => new Shape(
                    new Dimension(h, "Height"),
                    new Dimension(w, "Width"),
                    new Dimension(3, "Color", ImmutableList.Create("Red", "Green", "Blue"))
                )
            };
            
            return new ValueCollection
            {
                { "shape", shape },
                { "rate", fps },
                { "width", w },
                { "height", h },
            };
        }

        public async ValueTask DisposeAsync()
        {
            await StopWriteAsync();
        }
    }
}
