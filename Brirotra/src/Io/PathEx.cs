using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brirotra.Io
{
	/// <summary>
	/// Helper methods for working with file paths
	/// </summary>
	public static class PathEx
	{
		/// <summary>
		/// Normalizes a file path
		/// </summary>
		/// <param name="storagePath"></param>
		/// <returns></returns>
		public static string Normalize(string storagePath)
		{
			// Null passes through. Any other input, including an empty string, yields at least
			// "/".
			if (storagePath == null)
				return null;

			// Both separator kinds are accepted and repeated separators collapse. For example
			// "a\b//./../c" becomes "/a/c".
			var parts = storagePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
			var stack = new List<string>();
			foreach (var part in parts)
			{
				if (part == ".")
					continue;
				// ".." removes the previous segment. With nothing left to remove it is kept, so
				// "/a/../../b" becomes "../b".
				if (part == "..")
				{
					if (stack.Count > 0 && stack.Last() != "..")
						stack.RemoveAt(stack.Count - 1);
					else
						stack.Add(part);
				}
				else
					stack.Add(part);
			}
			var path = string.Join("/", stack);
			// Results starting with "." or containing ':' (such as "C:/data") get no leading
			// slash. Everything else is rooted with '/'.
			if (path.Contains(':') || path.StartsWith("."))
				return path;
			return "/" + path;
		}

		public static string SafeFileName(string str)
		{
			// str must not be null. Both slashes are replaced explicitly because
			// Path.GetInvalidFileNameChars depends on the platform and on Linux lacks '\'. For
			// example " a\b:c " gives "a_b:c" on Linux and "a_b_c" on Windows.
			str = str.Trim().Replace('/', '_').Replace('\\', '_');
			var invalid = Path.GetInvalidFileNameChars();
			foreach (var c in invalid)
			{
				str = str.Replace(c, '_');
			}
			return str;
		}

		/// <summary>
		/// Creates a relative path from one file or folder to another.
		/// </summary>
		/// <param name="fromPath">Contains the directory that defines the start of the relative path.</param>
		/// <param name="toPath">Contains the path that defines the endpoint of the relative path.</param>
		/// <returns>The relative path from the start directory to the end path.</returns>
		public static string MakeRelativePath(string fromPath, string toPath)
		{
			if (string.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
			if (string.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

			// Both paths must be absolute, otherwise the Uri constructor throws
			// UriFormatException.
			Uri fromUri = new Uri(fromPath);
			Uri toUri = new Uri(toPath);

			if (fromUri.Scheme != toUri.Scheme) return toPath;

			// Unescaping restores characters such as spaces that MakeRelativeUri writes as %20. A
			// fromPath without a trailing separator counts as a file. So from "C:\a\b" to
			// "C:\a\c.txt" gives "c.txt", but from "C:\a\b\" it gives "../c.txt".
			var path = Uri.UnescapeDataString(fromUri.MakeRelativeUri(toUri).ToString());

			if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
			{
				path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			}

			return path;
		}

		/// <summary>
		/// Gets a relative path
		/// </summary>
		/// <param name="relativeTo"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetRelativePath(string relativeTo, string path)
		{
			if (relativeTo == path) return "/";
			var fileName = Path.GetFileName(path);
			var relativeToParts = relativeTo.Split('/', '\\').Where(s => !String.IsNullOrEmpty(s)).ToList();
			var pathParts = path.Split('/', '\\').Where(s => !string.IsNullOrEmpty(s)).ToList();
			// The file name is removed here and appended at the end, so only directories are
			// matched, ordinally and case-sensitively. For example relativeTo "/a/b" and path
			// "/a/c/f.txt" give "../c/f.txt".
			if (pathParts.Count > 0)
				pathParts.RemoveAt(pathParts.Count - 1);
			while (relativeToParts.Count > 0 && pathParts.Count > 0 && relativeToParts.First() == pathParts.First())
			{
				relativeToParts.RemoveAt(0);
				pathParts.RemoveAt(0);
			}
			var parts = new List<string>();
			for (int i = 0; i < relativeToParts.Count; i++)
				parts.Add("..");
			parts.AddRange(pathParts);
			parts.Add(fileName);
			var path2 = string.Join("/", parts);
			return string.IsNullOrWhiteSpace(path2) ? "/" : path2;
		}
	}

	/// <summary>
	/// ProgressStream 
	/// An inherited stream implementation that is used to updated progresss identified by read and writes 
	/// Throws OperationCanceledException if cancelled via the <see cref="CancellationToken"/>
	/// (https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx)
	/// </summary>
	public class ProgressStream : Stream
	{
		readonly Stream _stream;
		double _progress;
		long? _size;
		long _pos;

		/// <summary>
		/// Delegate executed to update progress.  Progress is defined as a ratio of hte stream length position
		/// where 1.0 equals 100% complete.
		/// </summary>
		public ProgressDelegate Progress { get; set; }

		/// <summary>
		/// A cancellation token that can be used to cancel the task.  Throws an OperationCanceledException in the
		/// thread if cancelled.
		/// https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx
		/// </summary>
		public System.Threading.CancellationToken CancellationToken { get; set; }

		/// <summary>
		/// Takes an open stream useful when zero byte streams are read/writeen and the length/size is not known a priori.
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="size"></param>
		public ProgressStream(Stream stream, long? size = null)
		{
			// A supplied size replaces the inner stream's Length, so progress works for streams
			// that cannot report their length.
			_size = size;
			_stream = stream;
		}

		/// <summary>
		/// Close the stream
		/// </summary>
		public override void Close()
		{
			// Closing this wrapper also closes the wrapped stream.
			base.Close();
			_stream.Close();
		}


		/// <summary>
		/// Flush the stream
		/// </summary>
		public override void Flush()
		{
			_stream.Flush();
		}

		/// <summary>
		/// Seek the stream
		/// Also checks in case of cancellation using the <see cref="CancellationToken"/>
		/// (https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx)
		/// </summary>
		/// <exception cref="OperationCanceledException"/>
		/// <param name="offset">Offset of the cursor in the stream</param>
		/// <param name="origin">Origin of the seek operation</param>
		public override long Seek(long offset, SeekOrigin origin)
		{
			// Seek and SetLength check for cancellation before acting. Read and Write check
			// afterwards, so the finished transfer is reported first.
			CancellationToken.ThrowIfCancellationRequested();
			return _stream.Seek(offset, origin);
		}

		/// <summary>
		/// Set/change the length by a value.
		/// Also checks in case of cancellation using the <see cref="CancellationToken"/>
		/// (https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx)
		/// </summary>
		/// <exception cref="OperationCanceledException"/>
		/// <param name="value">Length to set the stream to</param>
		public override void SetLength(long value)
		{
			CancellationToken.ThrowIfCancellationRequested();
			_stream.SetLength(value);
		}

		/// <summary>
		/// Read from the stream.  Updates progress and determines whether the task should be cancelled 
		/// after the read coomplets.
		/// Also checks in case of cancellation using the <see cref="CancellationToken"/>
		/// (https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx)
		/// </summary>
		/// <exception cref="OperationCanceledException"/>
		/// <param name="buffer">Buffer of data being read from the stream.</param>
		/// <param name="offset">Offset of the cursor into the stream </param>
		/// <param name="count">Number of bytes to read</param>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int bytesRead = _stream.Read(buffer, offset, count);
			_pos += bytesRead;

			UpdateProgress();

			// If cancelled here, the bytes just read are not returned to the caller.
			CancellationToken.ThrowIfCancellationRequested();
			return bytesRead;
		}

		/// <summary>
		/// Write data to the stream.  Updates progress and determines whether the task should be cancelled 
		/// after the write.
		/// Also checks in case of cancellation using the <see cref="CancellationToken"/>
		/// (https://msdn.microsoft.com/en-us/library/system.threading.cancellationtokensource(v=vs.110).aspx)
		/// </summary>
		/// <exception cref="OperationCanceledException"/>
		/// <param name="buffer">Buffer of data being written to the stream.</param>
		/// <param name="offset">Offset of the cursor into the stream </param>
		/// <param name="count">Number of bytes to write</param>
		public override void Write(byte[] buffer, int offset, int count)
		{
			_stream.Write(buffer, offset, count);

			UpdateProgress();
			CancellationToken.ThrowIfCancellationRequested();
		}


		/// <summary>
		/// Determins whether the stream can be read from indicating a read operation will succeeed
		/// </summary>
		public override bool CanRead { get { return _stream.CanRead; } }

		/// <summary>
		/// Determins whether the stream can be seeked indicating a read operation will succeeed
		/// </summary>
		public override bool CanSeek { get { return _stream.CanSeek; } }

		/// <summary>
		/// Determins whether the stream can be written to indicating a write operation will succeeed
		/// </summary>
		public override bool CanWrite { get { return _stream.CanWrite; } }

		/// <summary>
		/// Length of the stream.
		/// </summary>
		public override long Length { get { return _size ?? _stream.Length; } }

		/// <summary>
		/// Gets or sets the position of the stream
		/// </summary>
		public override long Position
		{
			get
			{
				// For a non-seekable inner stream, position comes from _pos, which only reads
				// advance.
				return _stream.CanSeek ? _stream.Position : _pos;
			}

			set
			{
				_stream.Position = value;
			}
		}

		/// <summary>
		/// Updates progress by reporting how much of the stream has been processed.
		/// </summary>
		private void UpdateProgress()
		{
			// Nothing is reported at position 0 or for an empty stream, which also avoids dividing
			// by zero.
			if (_size == null && !_stream.CanSeek)
				return;
			if (Position == 0 || Length == 0)
				return;

			// For example 250 of 1000 bytes gives 0.25. A report is made only when the ratio
			// changed since the last one.
			var progress = (double)Position / Length;
			if (progress != _progress)
			{
				_progress = progress;
				if (Length == Position)
				{
					Progress?.Invoke($"Done of total {ByteSizeHelper.FormatByteSize(Length)}", 1.0f);
				}
				else
				{
					Progress?.Invoke($"{ByteSizeHelper.FormatByteSize(Position)} of total {ByteSizeHelper.FormatByteSize(Length)}", progress);
				}
			}
		}
	}


}
