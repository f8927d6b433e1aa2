/*
 * Drives the WaveFileReaderNAudio interop through a TestInteropContext that supplies only
 * file_path and data_pipe. Each test writes a small 16-bit WAV to a temporary path, initializes
 * and starts the reader, and polls the memory stream until a deadline. It then checks the floats
 * or checks that the file can be opened exclusively, and always deletes the file.
 */
using Drarelix.Units.Io.WaveFileReaderNAudio;
using NAudio.Wave;

namespace Units.Tests;

public class WaveFileReaderTests
{
    [Fact]
    public async Task Streams_each_sample_frame_as_one_float_per_channel()
    {
        var path = Path.Combine(Path.GetTempPath(), $"sound-{Guid.NewGuid():N}.wav");
        using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 2)))
        {
            // Stereo samples interleave. Frame 0 is (0, 16384) and frame 1 is (-16384, 8192),
            // which scale by 1/32768 to 0, 0.5, -0.5 and 0.25.
            short[] samples = [0, 16384, -16384, 8192];
            writer.WriteSamples(samples, 0, samples.Length);
        }
        try
        {
            var pipe = new MemoryStream();
            var reader = new WaveFileReaderNAudio();
            await reader.InitializeAsync(new TestInteropContext(new() { ["file_path"] = path, ["data_pipe"] = pipe }));
            await reader.StartAsync(CancellationToken.None);

            var deadline = DateTime.UtcNow.AddSeconds(10);
            // The loop waits for 16 bytes, four 4-byte floats, and stops early once the pipe can
            // no longer be read.
            while (pipe.CanRead && pipe.Length < 16 && DateTime.UtcNow < deadline)
            {
                await Task.Delay(10);
            }
            await reader.DisposeAsync();

            var values = new float[4];
            // ToArray is used rather than reading the stream, because it still returns the bytes
            // after the stream has been closed.
            Buffer.BlockCopy(pipe.ToArray(), 0, values, 0, 16);
            Assert.Equal(new[] { 0f, 0.5f, -0.5f, 0.25f }, values);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task Releases_the_file_after_reading_it_to_the_end_or_when_disposed_unstarted()
    {
        var path = Path.Combine(Path.GetTempPath(), $"sound-{Guid.NewGuid():N}.wav");
        using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
        {
            writer.WriteSamples(new short[] { 0, 16384 }, 0, 2);
        }
        try
        {
            var pipe = new MemoryStream();
            var reader = new WaveFileReaderNAudio();
            await reader.InitializeAsync(new TestInteropContext(new() { ["file_path"] = path, ["data_pipe"] = pipe }));
            await reader.StartAsync(CancellationToken.None);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // The loop stops once the pipe is closed, which the test takes as the reader having
            // reached the end of the file.
            while (pipe.CanRead && DateTime.UtcNow < deadline)
            {
                await Task.Delay(10);
            }
            // Opening with FileShare.None throws while any handle to the file is still open.
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            await reader.DisposeAsync();

            // A reader that is initialized but never started must also let go of the file when it
            // is disposed.
            var unstarted = new WaveFileReaderNAudio();
            await unstarted.InitializeAsync(new TestInteropContext(new() { ["file_path"] = path, ["data_pipe"] = new MemoryStream() }));
            await unstarted.DisposeAsync();
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
        finally
        {
            File.Delete(path);
        }
    }
}
