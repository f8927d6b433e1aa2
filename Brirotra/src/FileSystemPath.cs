using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirotra
{
    /// <summary>
    /// A file or directory path. Both '/' and '\' separate segments; a path keeps the separator
    /// kind that it first uses.
    /// </summary>
    public readonly struct FileSystemPath : IEquatable<FileSystemPath>
    {
        private static readonly char[] Separators = { '/', '\\' };

        /// <summary>
        /// Create a path from its string form
        /// </summary>
        /// <param name="path">File or directory path</param>
        public FileSystemPath(string path)
        {
            _path = path;
        }

        private readonly string _path;

        /// <summary>
        /// The path as a string
        /// </summary>
        public string Path => _path ?? string.Empty;

        /// <summary>
        /// The last segment, with its extension
        /// </summary>
        public string Name => Path.TrimEnd(Separators).Split(Separators).Last();

        /// <summary>
        /// The last segment without its extension
        /// </summary>
        public string NameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(Name);

        /// <summary>
        /// The extension of the last segment with its dot, e.g. ".png", or empty
        /// </summary>
        public string Extension => System.IO.Path.GetExtension(Name);

        /// <summary>
        /// The number of segments below the root
        /// </summary>
        public int Depth => Segments.Length;

        /// <summary>
        /// The directory holding this path, or null for a root or a bare name
        /// </summary>
        public FileSystemPath? ParentPath
        {
            get
            {
                var trimmed = Path.TrimEnd(Separators);
                var index = trimmed.LastIndexOfAny(Separators);
                if (index < 0 || trimmed.Length == 0)
                {
                    return null;
                }
                // "/a" and "C:\a" keep their root separator; the root itself has no parent.
                var parent = trimmed.Substring(0, index);
                return index == 0 || parent.EndsWith(':') ? new FileSystemPath(trimmed.Substring(0, index + 1)) : new FileSystemPath(parent);
            }
        }

        private char Separator => Path.IndexOfAny(Separators) is var index && index >= 0 ? Path[index] : '/';

        private string[] Segments => Path.Split(Separators, StringSplitOptions.RemoveEmptyEntries);

        private string Root => Path.StartsWith('/') || Path.StartsWith('\\') ? Path.Substring(0, 1) : string.Empty;

        /// <summary>
        /// Append a relative path; an absolute one replaces this path
        /// </summary>
        public FileSystemPath CombineWith(string path) => new FileSystemPath(System.IO.Path.Combine(Path, path));

        /// <summary>
        /// Append a relative path; an absolute one replaces this path
        /// </summary>
        public FileSystemPath CombineWith(FileSystemPath path) => CombineWith(path.Path);

        /// <summary>
        /// Drop "." segments, resolve ".." segments and repeated separators
        /// </summary>
        public FileSystemPath Normalize()
        {
            var stack = new List<string>();
            foreach (var segment in Segments)
            {
                if (segment == ".")
                {
                    continue;
                }
                // ".." past the start is kept, so relative paths may still climb out.
                if (segment == ".." && stack.Count > 0 && stack[^1] != "..")
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                else
                {
                    stack.Add(segment);
                }
            }
            return new FileSystemPath(Root + string.Join(Separator, stack));
        }

        /// <summary>
        /// True when this path lies below the given directory, at any depth
        /// </summary>
        public bool IsChildOf(FileSystemPath directory)
        {
            var own = Normalize();
            var parent = directory.Normalize();
            var ownSegments = own.Segments;
            var parentSegments = parent.Segments;
            return own.Root == parent.Root
                && ownSegments.Length > parentSegments.Length
                && parentSegments.SequenceEqual(ownSegments.Take(parentSegments.Length));
        }

        /// <summary>
        /// This path as seen from the given directory, with ".." where it lies outside of it
        /// </summary>
        public FileSystemPath RelativeTo(FileSystemPath directory)
        {
            var ownSegments = Normalize().Segments;
            var baseSegments = directory.Normalize().Segments;
            var common = 0;
            while (common < ownSegments.Length && common < baseSegments.Length && ownSegments[common] == baseSegments[common])
            {
                common++;
            }
            var segments = Enumerable.Repeat("..", baseSegments.Length - common).Concat(ownSegments.Skip(common));
            return new FileSystemPath(string.Join(Separator, segments));
        }

        /// <summary>
        /// Move this path from one directory to another; paths outside the old directory stay
        /// </summary>
        public FileSystemPath Rebase(FileSystemPath oldDirectory, FileSystemPath newDirectory)
        {
            if (Normalize() == oldDirectory.Normalize())
            {
                return newDirectory;
            }
            return IsChildOf(oldDirectory) ? newDirectory.CombineWith(RelativeTo(oldDirectory)) : this;
        }

        /// <summary>
        /// Replace the extension of the last segment
        /// </summary>
        /// <param name="extension">New extension, with or without dot</param>
        public FileSystemPath ChangeExtension(string extension) => new FileSystemPath(System.IO.Path.ChangeExtension(Path, extension));

        public bool Equals(FileSystemPath other) => string.Equals(Path, other.Path, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is FileSystemPath other && Equals(other);

        public override int GetHashCode() => Path.GetHashCode();

        public override string ToString() => Path;

        public static bool operator ==(FileSystemPath left, FileSystemPath right) => left.Equals(right);

        public static bool operator !=(FileSystemPath left, FileSystemPath right) => !left.Equals(right);
    }
}
