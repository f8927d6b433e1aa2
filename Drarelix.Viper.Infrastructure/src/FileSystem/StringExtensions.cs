/*
 * Case-insensitive whole-string wildcard match: "*" spans any characters and "?" exactly one, so
 * "*.TXT" matches "notes.txt".
 */
using System.Text.RegularExpressions;

namespace Drarelix.Viper.Infrastructure.FileSystem
{
    public static class StringExtensions
    {
        public static bool Like(this string str, string pattern)
        {
            return Regex.IsMatch(str, "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
