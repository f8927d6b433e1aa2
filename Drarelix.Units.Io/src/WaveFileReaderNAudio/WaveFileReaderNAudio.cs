/*
 * Streams a wave file to a pipe as 32-bit floats on a background worker thread. InitializeAsync
 * opens the file and takes the stream, StartAsync launches the worker, and StopWriteAsync requests
 * cancellation and detaches the stream. The worker converts and writes one sample frame per
 * iteration, then releases the file and closes the stream.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;

namespace Drarelix.Units.Io.WaveFileReaderNAudio
{
    using WaveFileReader = NAudio.Wave.WaveFileReader;

    public class WaveFileReaderNAudio : IInterop
    {
        public static readonly ParameterId FilePath = new("file_path");
        public static readonly ParameterId DataPipe = new("data_pipe");

        private CancellationTokenSource _cancellationTokenSource = new();

        private WaveFileReader? _waveFile;
        private Stream? _stream;
        /// <summary>
        /// Records whether a worker was launched and so took over disposing the file.
        /// </summary>
        private bool _started;

        public Task InitializeAsync(IInteropContext context)
        {
            var filePath = context.GetParameterValue<string>(FilePath);
            
            _waveFile = new WaveFileReader(filePath);
            _stream = context.GetParameterValue<Stream>(DataPipe);

            _cancellationTokenSource = new CancellationTokenSource();
            
            return Task.CompletedTask;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _started = true;
            var thread = new Thread(RunThread);
            thread.IsBackground = true;
            thread.Name = "WaveFileReader Worker";
            thread.Start();
            
            return Task.CompletedTask;
        }

        private void RunThread(object? obj)
        {
            if (_waveFile == null)
            {
                return;
            }
            
            // Four bytes per channel: for stereo, the left float goes to bytes 0–3 and the right
            // to bytes 4–7 of each frame write.
            var outBuffer = new byte[_waveFile.WaveFormat.Channels * 4];

            for (var i = 0; i < _waveFile.SampleCount; i++)
            {
                var bytes = _waveFile.ReadNextSampleFrame();
                for (var j = 0; j < bytes.Length; j++)
                {
                    if (!BitConverter.TryWriteBytes(outBuffer.AsSpan(j * 4), bytes[j]))
                    {
                        throw new Exception("Failed to get bytes from sample");
                    }
                }

                // Checked after conversion and before writing, so the frame converted when
                // cancellation is seen is not written.
                if (_cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                _stream?.Write(outBuffer);
            }

            // The worker owns the file once started, so it releases it when done reading.
            _waveFile.Dispose();

            // Closing the stream marks the end of output to the reading side.
            _stream?.Dispose();
            _stream = null;
        }
        
        public async Task StopWriteAsync()
        {
            await _cancellationTokenSource.CancelAsync();
            // With the field cleared, the worker skips its later writes and its final stream
            // disposal, so the worker does not close this stream.
            _stream = null;
        }

        public async ValueTask DisposeAsync()
        {
            await StopWriteAsync();
            // A started worker releases the file itself when it ends; only a never-started unit releases it here.
            if (!_started)
            {
                _waveFile?.Dispose();
            }
        }
    }
}
