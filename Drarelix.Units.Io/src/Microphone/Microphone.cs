/*
 * Captures audio from a Windows wave-in device and writes the raw PCM bytes of each recorded
 * buffer to a pipe stream supplied as a parameter. It also fills a UI parameter's options with the
 * available capture devices. InitializeAsync must run first: it creates the device, hooks the data
 * callback and fixes the stream and format. StartAsync then begins recording and StopWriteAsync
 * halts it. The callback runs on NAudio's recording thread and shares _stopping and _stream with
 * StopWriteAsync.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Model;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using NAudio;
using NAudio.Wave;

namespace Drarelix.Units.Io.Microphone
{
    public class Microphone : IInterop
    {
        public static readonly ParameterId DeviceId = new("device_id");
        public static readonly ParameterId SampleRate = new("sample_rate");
        public static readonly ParameterId Channels = new("channels");
        public static readonly ParameterId DataPipe = new("data_pipe");

        private WaveInEvent? _device;
        private Stream? _stream;

        /// <summary>
        /// Volatile because StopWriteAsync writes it while the recording thread reads it inside the
        /// callback.
        /// </summary>
        private volatile bool _stopping = false;

        public Task InitializeAsync(IInteropContext context)
        {
            _device = new WaveInEvent();
            _device.DataAvailable += OnMicrophoneDataAvailable;
            
            var sampleRate = context.GetParameterValue<int>(SampleRate);
            var channels = context.GetParameterValue<int>(Channels);
            var deviceId = context.GetParameterValue<int>(DeviceId);

            _stream = context.GetParameterValue<Stream>(DataPipe);

            _device.DeviceNumber = deviceId;
            // The two-argument WaveFormat constructor describes 16-bit PCM, so 44100 Hz with 2
            // channels gives 4-byte frames and the callback's 2-bytes-per-sample check passes.
            _device.WaveFormat = new WaveFormat(sampleRate, channels);

            // Only the upper bound is checked, after the device has already been created and
            // configured; negative numbers pass.
            if (_device.DeviceNumber >= WaveInEvent.DeviceCount)
            {
                return Task.FromException(
                    new IOException("Unable to find recording device. Check selected device."));
            }

            return Task.CompletedTask;
        }

        private void OnMicrophoneDataAvailable(object? sender, WaveInEventArgs e)
        {
            if ( _stopping )
            {
                return;
            }
            
            if (_device!.WaveFormat.BitsPerSample / 8 != 2)
            {
                throw new Exception("Expected 2 bytes per sample");
            }

            _stream?.Write(e.Buffer, 0, e.BytesRecorded);
        }
        
        public Task StopWriteAsync()
        {
            // Set before StopRecording so buffers still delivered while recording winds down are
            // dropped instead of written. The stream is only detached here, not disposed.
            _stopping = true;
            
            _device?.StopRecording();
            _stream = null;
            
            return Task.CompletedTask;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            _device?.StartRecording();
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            _device?.Dispose();
            _device = null;
            return ValueTask.CompletedTask;
        }
    }

    public static class MicrophoneUi
    {
        private static readonly ParameterId DeviceId = new("device_id");

        public static Task UpdateUiAsync(IUiActionContext actionContext)
        {
            try
            {
                // Default 0 with no minimum or maximum; each option pairs a device index from 0 to
                // DeviceCount-1 with that device's product name.
                var deviceIdContract = new ParameterValueContract.Integer(0,
                    null, null, new ValueOptions<int>(
                        Enumerable.Range(0, WaveInEvent.DeviceCount)
                            .Select(i => new ValueOption<int>(GetCapabilities(i).ProductName, i))
                            .ToImmutableArray()
                    )
                );

                actionContext.DispatchTransaction(transaction =>
                {
                    transaction.OverrideNodeInputParameterContract(DeviceId, deviceIdContract);
                });

                return Task.CompletedTask;

            }
            catch (Exception ex)
            {
                // Failures from the device queries come back as a faulted task rather than a
                // synchronous throw.
                return Task.FromException(ex);
            }
        }

        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            var capabilities = new WaveInCapabilities();
            var structSize = Marshal.SizeOf(capabilities);
            MmException.Try(WaveInterop.waveInGetDevCaps((IntPtr)devNumber, out capabilities, structSize), "waveInGetDevCaps");
            return capabilities;
        }
    }
}
