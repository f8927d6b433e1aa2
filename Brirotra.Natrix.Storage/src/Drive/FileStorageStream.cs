/*
 * Wraps a stream opened for writing by FileStorage and forwards every call to it. It remembers
 * whether the contents were changed so that Flush and Close can report a Modified event to the
 * owning storage for the stored path.
 */
using System;
using System.IO;

namespace Brirotra.Natrix.Storage.Drive
{
    public class FileStorageStream : Stream
    {
        private readonly FileStorage _storage;
        private readonly string _storagePath;
        private readonly Stream _stream;
        /// <summary>
        /// Set by Write, and by SetLength only when the length really changes. It is never reset,
        /// so every later Flush or Close raises Modified again.
        /// </summary>
        private bool _isModified = false;

        public override bool CanRead
        {
            get { return _stream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _stream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _stream.CanWrite; }
        }

        public override long Length
        {
            get { return _stream.Length; }
        }

        public override long Position
        {
            get
            {
                return _stream.Position;
            }
            set
            {
                _stream.Position = value;
            }
        }

        public FileStorageStream(Stream stream, FileStorage storage, string storagePath)
        {
            _stream = stream;
            _storage = storage;
            _storagePath = storagePath;
        }

        /// <summary>
        /// The inner stream is closed before the event is raised, so a listener that opens the file
        /// sees the finished contents.
        /// </summary>
        public override void Close()
        {
            _stream.Close();
            base.Close();
            if (_isModified)
                _storage.RaiseModified(false, _storagePath, DateTime.UtcNow, -1, _storage.EventThrottle); // We don't know the new file size here
        }

        public override void Flush()
        {
            _stream.Flush();
            if (_isModified)
                _storage.RaiseModified(false, _storagePath, DateTime.UtcNow, -1, _storage.EventThrottle); // We don't know the new file size here
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            if (_stream.Length != value)
            {
                _stream.SetLength(value);
                _isModified = true;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
            _isModified = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
