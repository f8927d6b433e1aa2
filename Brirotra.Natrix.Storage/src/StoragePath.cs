/*
 * Checks storage-relative paths against character sets built once from the platform's invalid path
 * and file-name characters, and splits paths into their ancestor prefixes. ThrowIfPathInvalid
 * throws where the other checks return false. It and PathIsValid also refuse parent references
 * unless allowOutside is set.
 */
namespace Brirotra.Natrix.Storage
{
    public static class StoragePath
    {
        public static readonly HashSet<char> InvalidChars;
        public static readonly HashSet<char> InvalidLinuxChars;

        static StoragePath()
        {
            // Slashes stay allowed as separators and the colon is refused, so drive letters and
            // URL schemes are rejected on every platform.
            InvalidChars = new HashSet<char>(Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()));
            InvalidChars.Remove('/');
            InvalidChars.Remove('\\');
            InvalidChars.Add(':');

            InvalidLinuxChars = new HashSet<char>(Path.GetInvalidPathChars().Concat(Path.GetInvalidFileNameChars()));
            InvalidLinuxChars.Remove('/');
            InvalidLinuxChars.Remove('\\');
            InvalidLinuxChars.Add(':');
            // On top of the general set, the Linux set also refuses ?, = and &.
            InvalidLinuxChars.Add('?');
            InvalidLinuxChars.Add('=');
            InvalidLinuxChars.Add('&');
        }

        public static void ThrowIfPathInvalid(string path, bool allowOutside = false)
        {
            // Without allowOutside, "../", "..\\", ":" and a lone or trailing ".." parent
            // reference are refused.
            if (string.IsNullOrEmpty(path) ||
                (!allowOutside && (path.Contains("../") || path.Contains("..\\") || path.Contains(":") ||
                    path == ".." || path.EndsWith("/..") || path.EndsWith("\\.."))))
            {
                throw new ArgumentException("Path is outside of workspace: " + path);
            }

            // Once the parent-reference checks pass, any character from InvalidChars still throws,
            // naming that character.
            var span = path.AsSpan();
            for (int i = 0; i < span.Length; i++)
            {
                var c = span[i];
                if (InvalidChars.Contains(c))
                {
                    throw new ArgumentException($"Invalid path character {c}");
                }
            }
        }

        /// <summary>
        /// Returns true for any non-empty string with no colon and no character from InvalidChars,
        /// so a leading slash or a .. does not make it false.
        /// </summary>
        public static bool IsRelativePath(string? path)
        {
            if (string.IsNullOrEmpty(path) || path.Contains(":"))
            {
                return false;
            }

            var span = path.AsSpan();
            for (var i = 0; i < span.Length; i++)
            {
                var c = span[i];
                if (InvalidChars.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }
        public static bool IsValidLinuxPath(string? path)
        {
            if (string.IsNullOrEmpty(path) || path.Contains(":"))
            {
                return false;
            }

            var span = path.AsSpan();
            for (var i = 0; i < span.Length; i++)
            {
                var c = span[i];
                if (InvalidLinuxChars.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Stricter than ThrowIfPathInvalid: without allowOutside, any "..", even inside a name
        /// such as a..b, fails.
        /// </summary>
        public static bool PathIsValid(string? path, bool allowOutside)
        {
            if (string.IsNullOrEmpty(path) || (!allowOutside && (path.Contains("..") || path.Contains(":"))))
            {
                return false;
            }

            var span = path.AsSpan();
            for (var i = 0; i < span.Length; i++)
            {
                var c = span[i];
                if (InvalidChars.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Yields the root and then every ancestor down to the path itself, e.g. a normalized
        /// /a/b/c gives /, /a, /a/b and /a/b/c. Step i joins tokens 1 through i, and token 0 is
        /// never appended because for a path starting with / it is the empty piece before the first
        /// slash.
        /// </summary>
        public static IEnumerable<string> GetPartialPaths(string path)
        {
            if (path == "/")
            {
                yield return "/";
                yield break;
            }

            path = Brirotra.Io.PathEx.Normalize(path);
            var tokens = path.Split('/');
            for (int i = 0; i < tokens.Length; i++)
            {
                var sb = new System.Text.StringBuilder();
                for (int j = 1; j <= i; j++)
                {
                    sb.Append("/" + tokens[j]);
                }

                if (sb.Length == 0)
                {
                    yield return "/";
                }
                else
                {
                    yield return sb.ToString();
                }
            }
        }
    }
}
