using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Brirotra
{
    /// <summary>
    /// Helpers that turn identifiers into display text and file names
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Upper-case the first character, e.g. "gain" becomes "Gain"
        /// </summary>
        public static string Capitalize(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text.Substring(1);

        /// <summary>
        /// Underscores become spaces and the first character is upper-cased, e.g. "max_value"
        /// becomes "Max value"
        /// </summary>
        public static string CapitalizeReplaceUnderscore(this string text) => text?.Replace('_', ' ').Capitalize();

        /// <summary>
        /// Trim every line and drop leading and trailing blank lines, e.g. of indented xml text
        /// </summary>
        public static string TrimLines(this string text) =>
            string.Join("\n", text.Split('\n').Select(line => line.Trim())).Trim();

        /// <summary>
        /// Spaces are dropped and the next character is upper-cased, so "max pool" becomes
        /// "MaxPool"
        /// </summary>
        public static string ToPascalCase(this string text)
        {
            var builder = new StringBuilder();
            var first = true;
            foreach (var c in text)
            {
                if (c == ' ')
                {
                    first = true;
                    continue;
                }
                builder.Append(first ? char.ToUpper(c) : c);
                first = false;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Words are joined by underscores, where a word ends at a space or before an upper-case
        /// letter that follows a lower-case one or digit, so "My unitName" becomes "My_unit_Name"
        /// </summary>
        public static string ToSnakeCase(this string text)
        {
            var separated = Regex.Replace(text.Trim(), "(?<=[a-z0-9])(?=[A-Z])", " ");
            return string.Join("_", separated.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
