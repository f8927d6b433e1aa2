/*
 * Receives live video over a pipe, shows it as a timeline track and, if persistence is on, encodes
 * it to an MP4 that then replaces the live track. InitializeAsync reads the arguments, sizes and
 * repository and must run before StartAsync. StartAsync starts threads joined by two blocking
 * queues. The read thread turns each fixed-size record into a BGR frame for the display queue and,
 * when persistent, the encode queue. The display thread builds bitmaps on the UI dispatcher and
 * the encode thread writes them with H264Writer. DisposeAsync sets _stopping and cancels the
 * token; together with CompleteAdding, these end the threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brirotra;
using Drarelix.Viper.Api;
using MiveLia.Modules.Timeline.Api;
using MiveLia.Track.Context;
using MiveLia.Wpf.Utils;

namespace MiveLia.Modules.LiveVideoTrack.Unit;

/// <summary>
///     Converts stream frame to track data.
/// </summary>
public class LiveVideoTrack : IInterop, IAsyncDisposable
{
    private LiveVideoRepository _repository;
    private Drarelix.Viper.Object.Expressions.ITensor _dataTensor;
    private Drarelix.Viper.Object.Expressions.ITensor _timeTensor;
    private ITimelineViewModel _timeline;
    private ITrackViewModel _track;
    private int _bitrate;
    private BlockingCollection<BgrVideoFrame> _framesToEncode;
    private BlockingCollection<BgrVideoFrame> _framesToDisplay;
    private int _width;
    private int _height;
    private int _channels;
    private double _fps;
    private string _filePath;
    private bool _persistent;
    private Stream _stream;
    private Thread _readThread;
    private Thread _displayThread;
    private Thread _encodeThread;
    private volatile bool _stopping;
    private CancellationTokenSource _cancellationTokenSource;


    /// <inheritdoc />
    public Task InitializeAsync(IInteropContext context)
    {
        _dataTensor =
        (Drarelix.Viper.Object.Expressions.ITensor)context.RawArgs["data"];
        _timeTensor =
            (Drarelix.Viper.Object.Expressions.ITensor)context.RawArgs["time"];

        var unit = (Drarelix.Viper.Model.Node.Unit)context.Node;
        var model = context.Unit;
        _timeline = context.Timeline;

        _stream = (Stream)context.RawArgs["pipe"];
        _persistent = (bool)context.RawArgs["persistent"];
        var quality = (double)context.RawArgs["quality"];

        if (model == null || unit == null || _timeline == null || _stream == null || _dataTensor == null)
        {
            throw new ArgumentNullException();
        }

        _repository =
            CreateTrackRepository(unit.Info.UserName ?? model.Info.DisplayName ?? unit.UnitId.Id,
                _dataTensor.Shape, _dataTensor.Frequency, _persistent);
        _width = _dataTensor.Shape[-2].Size;
        _height = _dataTensor.Shape[-1].Size;
        _fps = _dataTensor.Frequency;
        string fileName = _repository.TrackName + ".mp4";
        // The MP4 is placed beside the temporary sample file; without a parent path, the bare file
        // name is used relative to the current directory.
        _filePath = context.TempSampleFile.Path.ParentPath?.CombineWith(fileName).Path ?? fileName;
        // Bitrate is pixels per second times quality: 640x480 at 30 fps with quality 0.1 gives
        // 921,600 bits per second.
        _bitrate = (int)(_width * _height * _fps * quality);

        // Two dimensions mean one gray channel; with three dimensions the channel count comes from
        // the first dimension.
        _channels = _dataTensor.Shape.Count switch
        {
            2 => 1,
            3 => (int)_dataTensor.Shape[0],
            _ => throw new FormatException(
                $"Shape must be [y,x] or [y,x,ch] where ch is 1 (gray) or 3 (RGB)")
        };

        _cancellationTokenSource = new CancellationTokenSource();

        DispatcherHelper.Invoke(() =>
        {
            // This track is what EncodeVideoToFile later replaces with the file-backed one.
            _track = _timeline.AddNewTrack(_repository);
        });

        return Task.CompletedTask;
    }

    public Task StopWriteAsync() => Task.CompletedTask;
    public Task StartAsync(CancellationToken cancellationToken)
    {
        _framesToEncode = new BlockingCollection<BgrVideoFrame>();
        _framesToDisplay = new BlockingCollection<BgrVideoFrame>();

        _readThread = new Thread(ProcessStreamData)
        {
            IsBackground = true,
            Name = "LiveVideoTrack ReadStream"
        };
        _readThread.Start();

        _displayThread = new Thread(DisplayFrames)
        {
            IsBackground = true,
            Name = "LiveVideoTrack Display"
        };
        _displayThread.Start();

        if (_persistent)
        {
            _encodeThread = new Thread(EncodeVideoToFile)
            {
                IsBackground = true,
                Name = "LiveVideoTrack Encode"
            };
            // The apartment must be set before Start; the sink writer is created and used only on
            // this thread.
            _encodeThread.SetApartmentState(ApartmentState.MTA);
            _encodeThread.Start();
        }

        return Task.CompletedTask;
    }

    private void DisplayFrames()
    {
        // The loop ends when the queue is completed and drained, or as soon as _stopping is seen,
        // which drops any queued frames.
        foreach (var data in _framesToDisplay.GetConsumingEnumerable())
        {
            if (_stopping)
            {
                return;
            }

            // Invoke is synchronous, so each frame is turned into a bitmap with packed rows of
            // _width * 3 bytes and registered before the next one is taken.
            DispatcherHelper.Dispatcher.Invoke(() =>
            {
                // Create source.
                BitmapSource image = BitmapSource.Create(_width, _height, 96, 96,
                    PixelFormats.Bgr24, null, data.B8G8R8, _width * 3);

                // Draw the image
                _repository.RegisterNewFrame(image, data.Start, data.Duration);
            });
        }
    }

    private void EncodeVideoToFile()
    {
        try
        {
            // The writer is disposed at the end of this block, so the file is finalized before the
            // track is replaced with it.
            using (var video = new H264Writer(_filePath, _bitrate, _width, _height, _fps))
            {
                try
                {
                    // Cancellation wakes this loop even while it waits on an empty queue; the
                    // exception is swallowed so the file is still finalized and the track
                    // replaced.
                    foreach (var frame in _framesToEncode.GetConsumingEnumerable(_cancellationTokenSource.Token))
                    {
                        if (_stopping)
                        {
                            break;
                        }

                        video.EncodeFrameBgr24(frame.B8G8R8, frame.Start, frame.Duration);
                    }
                }
                catch (OperationCanceledException)
                {
                    // ignore
                }
            }

            DispatcherHelper.Dispatcher.Invoke(() =>
            {
                if (_timeline != null && _track != null && !_timeline.IsDisposing)
                {
                    // The live track is swapped for one that reads the finished MP4, and then its
                    // payload is scanned.
                    var newTrack = _timeline.ReplaceTrack(_track, _track.Name, _filePath, "videomp4",
                        TimeCodedType.OnlyOffset, new Shape(1), _fps);

                    newTrack.ScanPayload();
                }
            });
        }
        catch (Exception error)
        {
            // Any failure, including one from the writer's constructor, is shown in a message box
            // and the live track stays.
            DisplayError($"Writing video to file for track \"{_repository.TrackName}\" failed: " + error.Message);
        }
    }

    private static LiveVideoRepository CreateTrackRepository(string name, Shape shape, double frequency, bool persist)
    {
        return new LiveVideoRepository(name, shape, frequency, persist);
    }

    private void ProcessStreamData()
    {
        // A record holds the flat pixel count plus the time tensor. The time part is two 32-bit
        // floats at offsets 0 and 4, and the pixels start at offset 8.
        byte[] readBuffer = new byte[_dataTensor.Shape.Flat + _timeTensor.ByteSize];

        try
        {
            while (!_stopping)
            {
                int offset = 0;

                // Reads accumulate until the record is full, since one read may return fewer bytes
                // than requested.
                while (_stream.CanRead && offset < readBuffer.Length)
                {
                    int read = _stream.Read(readBuffer, offset, readBuffer.Length - offset);
                    // Zero bytes means no data yet, so the thread exits if stopping and otherwise
                    // sleeps 1 ms and retries.
                    if (read == 0)
                    {
                        if (_stopping)
                        {
                            return;
                        }

                        Thread.Sleep(1);
                    }

                    offset += read;
                }

                var start = TimeSpan.FromSeconds(BitConverter.ToSingle(readBuffer, 0));
                // The second float is used as the end time; duration below is end minus start, so
                // 1.00 and 1.04 give about 40 ms.
                var duration = TimeSpan.FromSeconds(BitConverter.ToSingle(readBuffer, 4));
                BgrVideoFrame frame;
                // A new array is needed for each frame because readBuffer is overwritten by the
                // next record while the queues may still hold this frame.
                var begin = new byte[_width * _height * 3];

                if (_channels == 3)
                {
                    // Data contains "RGB"
                    CopyRgb24ToBgr24(_width, _height, readBuffer, 8, begin);
                }
                else if (_channels == 1)
                {
                    // Data contains single color
                    CopyGray8ToBgr24(_width, _height, readBuffer, 8, begin);
                }
                else
                {
                    throw new FormatException($"Invalid bit depth {_channels}, only 1 or 3 is supported");
                }

                frame = new BgrVideoFrame(start, duration - start, begin);

                _framesToDisplay.Add(frame);
                if (_persistent)
                {
                    _framesToEncode.Add(frame);
                }
            }
        }
        catch (Exception error)
        {
            // Setting _stopping makes the display and encode threads stop at their next frame.
            _stopping = true;
            DisplayError($"Writing video to file for track \"{_repository.TrackName}\" failed: " + error.Message);
        }
        finally
        {
            // Completing the queues ends the consumers once the queues are drained, both after a
            // normal stop and after an error.
            _framesToDisplay.CompleteAdding();
            if (_persistent)
            {
                _framesToEncode.CompleteAdding();
            }
        }
    }

    private static void DisplayError(string message)
    {
        // Invoke blocks the caller until the modal message box is closed.
        DispatcherHelper.Dispatcher.Invoke(() => MessageBox.Show(message));
    }

    /// <summary>
    /// Pixels are read in order from offset as R, G, B and written reversed, so 10, 20, 30 becomes
    /// 30, 20, 10. The source needs width*height*3 bytes after offset.
    /// </summary>
    private static unsafe void CopyRgb24ToBgr24(int width, int height, byte[] source, int offset, byte[] target)
    {
        fixed (byte* pSource = source, pTarget = target)
        {
            byte* r = pSource + offset;

            for (int row = 0; row < height; row++)
            {
                byte* b = pTarget + width * 3 * row;
                for (int col = 0; col < width; col++)
                {
                    *(b + 2) = *r++;
                    *(b + 1) = *r++;
                    *(b + 0) = *r++;
                    b += 3;
                }
            }
        }
    }

    /// <summary>
    /// Each gray byte fills all three channels, so 128 becomes 128, 128, 128. The source needs
    /// width*height bytes after offset.
    /// </summary>
    private static unsafe void CopyGray8ToBgr24(int width, int height, byte[] source, int offset, byte[] target)
    {
        fixed (byte* pSource = source, pTarget = target)
        {
            byte* r = pSource + offset;

            for (int row = 0; row < height; row++)
            {
                byte* b = pTarget + width * 3 * row;
                for (int col = 0; col < width; col++)
                {
                    byte c = *r++;
                    *(b + 0) = c;
                    *(b + 1) = c;
                    *(b + 2) = c;
                    b += 3;
                }
            }
        }
    }

    /// <summary>
    /// Only signals the threads through the flag and the token; it does not wait for them to
    /// finish.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _stopping = true;
        await _cancellationTokenSource.CancelAsync();
    }
}

/// <summary>
/// Duration already holds end minus start, and B8G8R8 holds width*height*3 bytes.
/// </summary>
public record BgrVideoFrame(TimeSpan Start, TimeSpan Duration, byte[] B8G8R8);
