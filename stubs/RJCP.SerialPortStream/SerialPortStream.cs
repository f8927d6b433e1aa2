// Stand-in for RJCP.SerialPortStream's SerialPortStream: the members the callers use, handed on to
// System.IO.Ports.SerialPort.
namespace RJCP.IO.Ports
{
    /// <summary>
    /// A serial port as a stream: reads and writes go to the port's base stream once it is open.
    /// </summary>
    public class SerialPortStream : System.IO.Stream
    {
        private readonly System.IO.Ports.SerialPort _port;

        public SerialPortStream(string port, int baud, int data, Parity parity, StopBits stopbits)
        {
            _port = new System.IO.Ports.SerialPort(port, baud, (System.IO.Ports.Parity)parity, data, ToStopBits(stopbits));
        }

        public string PortName => _port.PortName;

        public bool IsOpen => _port.IsOpen;

        public bool IsDisposed { get; private set; }

        public bool RtsEnable
        {
            get => _port.RtsEnable;
            set => _port.RtsEnable = value;
        }

        public bool DtrEnable
        {
            get => _port.DtrEnable;
            set => _port.DtrEnable = value;
        }

        public override int ReadTimeout
        {
            get => _port.ReadTimeout;
            set => _port.ReadTimeout = value;
        }

        public override int WriteTimeout
        {
            get => _port.WriteTimeout;
            set => _port.WriteTimeout = value;
        }

        public override bool CanTimeout => true;
        public override bool CanRead => _port.IsOpen;
        public override bool CanWrite => _port.IsOpen;
        public override bool CanSeek => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public void Open() => _port.Open();

        /// <summary>
        /// Closes the port only; it can be opened again until it is disposed.
        /// </summary>
        public override void Close() => _port.Close();

        public override int Read(byte[] buffer, int offset, int count) => _port.BaseStream.Read(buffer, offset, count);

        public override void Write(byte[] buffer, int offset, int count) => _port.BaseStream.Write(buffer, offset, count);

        public override void Flush()
        {
            if (_port.IsOpen)
            {
                _port.BaseStream.Flush();
            }
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                _port.Dispose();
                IsDisposed = true;
            }
            base.Dispose(disposing);
        }

        private static System.IO.Ports.StopBits ToStopBits(StopBits stopBits) => stopBits switch
        {
            StopBits.One5 => System.IO.Ports.StopBits.OnePointFive,
            StopBits.Two => System.IO.Ports.StopBits.Two,
            _ => System.IO.Ports.StopBits.One
        };
    }
}
