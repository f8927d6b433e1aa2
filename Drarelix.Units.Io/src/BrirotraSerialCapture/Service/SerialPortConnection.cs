using System.Text;
using RJCP.IO.Ports;

namespace Drarelix.Units.Io.BrirotraSerialCapture.Service
{
    /// <summary>
    /// Byte and line access to a serial port with look-ahead: bytes peeked stay queued until they
    /// are read.
    /// </summary>
    public class SerialPortConnection : IDisposable
    {
        private readonly SerialPortStream _port;
        private readonly List<byte> _peeked = new();

        public SerialPortConnection(string port, PortConfig portConfig)
        {
            PortConfig = portConfig;
            _port = new SerialPortStream(port, portConfig.BaudRate, portConfig.DataBits, portConfig.Parity, portConfig.StopBits)
            {
                RtsEnable = portConfig.FlowControl == FlowControl.RtsCts,
                DtrEnable = portConfig.FlowControl == FlowControl.DtrDsr,
                WriteTimeout = 2000,
                ReadTimeout = 2000
            };
        }

        public string Port => _port.PortName;

        public PortConfig PortConfig { get; }

        public void Open()
        {
            _peeked.Clear();
            if (!_port.IsOpen)
            {
                _port.Open();
            }
        }

        public void Close()
        {
            if (!_port.IsDisposed && _port.IsOpen)
            {
                _port.Close();
            }
        }

        public void Dispose()
        {
            _port.Dispose();
        }

        /// <summary>
        /// Writes the text as ASCII and flushes it.
        /// </summary>
        public void Write(string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            _port.Write(bytes, 0, bytes.Length);
            _port.Flush();
        }

        public int PeekByte()
        {
            Fill(1);
            return _peeked[0];
        }

        public int ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public byte[] ReadBytes(int count)
        {
            Fill(count);
            var bytes = _peeked.GetRange(0, count).ToArray();
            _peeked.RemoveRange(0, count);
            return bytes;
        }

        public string PeekString(int length)
        {
            Fill(length);
            return Encoding.ASCII.GetString(_peeked.GetRange(0, length).ToArray());
        }

        /// <summary>
        /// Reads up to and including the next '\n' and returns the line without its line end.
        /// </summary>
        public string ReadLine()
        {
            var builder = new StringBuilder();
            int c;
            while ((c = ReadByte()) != '\n')
            {
                builder.Append((char)c);
            }
            return builder.ToString().TrimEnd('\r');
        }

        /// <summary>
        /// Reads from the port until at least count bytes are queued; a read timeout throws.
        /// </summary>
        private void Fill(int count)
        {
            while (_peeked.Count < count)
            {
                var b = _port.ReadByte();
                if (b < 0)
                {
                    throw new EndOfStreamException("The serial port stream ended.");
                }
                _peeked.Add((byte)b);
            }
        }
    }
}
