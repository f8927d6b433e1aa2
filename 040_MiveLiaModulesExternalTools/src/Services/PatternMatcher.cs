using System.IO.Enumeration;

namespace MiveLia.Modules.ExternalTools.Services
{
    /// <summary>
    /// File name patterns of the external tools, e.g. "*.py".
    /// </summary>
    internal static class PatternMatcher
    {
        /// <summary>
        /// Matches a name against a pattern with the Windows file name rules ('*' and '?', case
        /// ignored, "*.*" also matching names without a dot).
        /// </summary>
        public static bool StrictMatchPattern(string expression, string name)
        {
            return FileSystemName.MatchesWin32Expression(FileSystemName.TranslateWin32Expression(expression), name);
        }
    }
}
