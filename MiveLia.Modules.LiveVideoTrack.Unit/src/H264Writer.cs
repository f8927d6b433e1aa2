/*
 * Encodes 24-bit frames into H.264 video in an MPEG-4 file through a Media Foundation sink writer.
 * The constructor sets things up in a fixed order: it starts Media Foundation, adds the H.264
 * output stream, sets the uncompressed input type on that stream and calls BeginWriting. After
 * that, EncodeFrameBgr24 can be called repeatedly, and Dispose finalizes the file. Width and
 * height are fixed once and set the size of every frame.
 */
using System;
using Vortice.MediaFoundation;

namespace MiveLia.Modules.LiveVideoTrack.Unit;

/// <summary>
///     See interesting reading:
///     https://docs.microsoft.com/en-us/windows/win32/medfound/supported-mpeg-4-video-decoder-attribute-keys
///     and https://docs.microsoft.com/en-us/windows/win32/medfound/xvid-encoder-dmo
///     https://github.com/sharpdx/SharpDX/blob/master/Source/SharpDX.MediaFoundation/MPEG4MFT.cs
///     https://docs.microsoft.com/en-us/windows/win32/api/mfapi/nf-mfapi-mfcreatemfbytestreamontempfile
/// </summary>
internal class H264Writer : IDisposable
{
    private readonly int _width;
    private readonly int _height;
    private IMFSinkWriter _sinkWriter;
    private readonly int _streamIndex;

    public H264Writer(string filePath, int bitRate, int width, int height, double fps)
    {
        _width = width;
        _height = height;

        // Any file already at the path is deleted before the sink writer opens it.
        if (System.IO.Path.Exists(filePath))
        {
            System.IO.File.Delete(filePath);
        }

        MediaFactory.MFStartup(false).CheckError();

        using IMFMediaType outputMediaType = MediaFactory.MFCreateMediaType();
        outputMediaType.Set(MediaTypeAttributeKeys.MajorType, MediaTypeGuids.Video);
        outputMediaType.Set(MediaTypeAttributeKeys.Subtype, VideoFormatGuids.H264);
        outputMediaType.Set(MediaTypeAttributeKeys.AvgBitrate, (uint)bitRate);
        outputMediaType.Set(MediaTypeAttributeKeys.InterlaceMode, (uint)VideoInterlaceMode.Progressive);
        MediaFactory.MFSetAttributeSize(outputMediaType, MediaTypeAttributeKeys.FrameSize, (uint)_width, (uint)_height);
        // The frame rate is stored as a ratio over 1024 so fractional rates survive; 29.97 fps
        // gives (uint)30689.28, which is 30689/1024.
        MediaFactory.MFSetAttributeRatio(outputMediaType, MediaTypeAttributeKeys.FrameRate, (uint)(fps * 1024), 1024);
        MediaFactory.MFSetAttributeRatio(outputMediaType, MediaTypeAttributeKeys.PixelAspectRatio, 1, 1);

        IMFAttributes sinkAttributes = MediaFactory.MFCreateAttributes(0);
        sinkAttributes.Set(TranscodeAttributeKeys.TranscodeContainertype, TranscodeContainerTypeGuids.Mpeg4);
        sinkAttributes.Set(SinkWriterAttributeKeys.ReadwriteEnableHardwareTransforms, true);

        _sinkWriter = MediaFactory.MFCreateSinkWriterFromURL(filePath, null, sinkAttributes);
        // The output stream must exist before its input type can be set; the returned index
        // addresses this stream in every later call.
        _streamIndex = _sinkWriter.AddStream(outputMediaType);

        using IMFMediaType inputMediaType = MediaFactory.MFCreateMediaType();
        inputMediaType.Set(MediaTypeAttributeKeys.MajorType, MediaTypeGuids.Video);
        // Media Foundation's RGB24 stores each pixel as blue, green, red in memory, which matches
        // the BGR arrays passed to EncodeFrameBgr24.
        inputMediaType.Set(MediaTypeAttributeKeys.Subtype, VideoFormatGuids.Rgb24);
        inputMediaType.Set(MediaTypeAttributeKeys.InterlaceMode, (uint)VideoInterlaceMode.Progressive);
        MediaFactory.MFSetAttributeSize(inputMediaType, MediaTypeAttributeKeys.FrameSize, (uint)_width, (uint)_height);
        MediaFactory.MFSetAttributeRatio(inputMediaType, MediaTypeAttributeKeys.FrameRate, (uint)(fps * 1024), 1024);
        MediaFactory.MFSetAttributeRatio(inputMediaType, MediaTypeAttributeKeys.PixelAspectRatio, 1, 1);

        _sinkWriter.SetInputMediaType(_streamIndex, inputMediaType, null);

        // No sample may be written before this call.
        _sinkWriter.BeginWriting();
    }

    public void EncodeFrameBgr24(byte[] bgr, TimeSpan timeStart, TimeSpan duration)
    {
        // A 640x480 frame is 921,600 bytes, and the caller's array is expected to hold exactly one
        // frame.
        int bufferSize = _width * _height * 3; // 3 bytes per pixel in BGR mode
        using var buffer = MediaFactory.MFCreate2DMediaBuffer(_width, _height, 20, false);

        using var raw2dBuffer = buffer.QueryInterface<IMF2DBuffer>();
        raw2dBuffer.ContiguousCopyFrom(bgr, bgr.Length);

        // Don't forget to set the valid data length in the buffer
        buffer.CurrentLength = bufferSize;

        using var sample = MediaFactory.MFCreateSample();
        sample.AddBuffer(buffer);
        // Media Foundation times are in 100-nanosecond units, so microseconds are multiplied by
        // 10; 40 ms becomes 400,000.
        sample.SampleTime = (long)(timeStart.TotalMicroseconds * 10);
        sample.SampleDuration = (long)(duration.TotalMicroseconds * 10);

        _sinkWriter.WriteSample(_streamIndex, sample);
    }

    public void Dispose()
    {
        // Finalize completes the MP4 and must run before the writer is released; setting the field
        // to null makes a second Dispose do nothing.
        _sinkWriter?.Finalize();
        _sinkWriter?.Dispose();
        _sinkWriter = null;
    }
}
