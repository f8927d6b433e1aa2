using System.IO.Enumeration;

namespace Brirotra.Io
{
    /// <summary>
    /// File name patterns with the wildcards of the Windows shell
    /// </summary>
    public static class PatternMatcher
    {
        /// <summary>
        /// True when the name matches the pattern, e.g. "*.py" or "Makefile"; '*' matches any
        /// run of characters, '?' one character, "*.*" any name, and case is ignored
        /// </summary>
        public static bool StrictMatchPattern(string expression, string name) =>
            FileSystemName.MatchesWin32Expression(FileSystemName.TranslateWin32Expression(expression), name, ignoreCase: true);
    }
}
