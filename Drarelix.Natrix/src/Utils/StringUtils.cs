/*
 * Converts between space-separated words and Pascal case, and parses booleans from common text
 * forms.
 */
using System;
using System.Text;

namespace Drarelix.Natrix.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// Spaces are removed and the first letter of each word is upper-cased, while the remaining
        /// letters are left as they are. For example, "hello big world" becomes "HelloBigWorld".
        /// </summary>
        public static string ToPascalCase(this string text)
        {
            var builder = new StringBuilder();
            var first = true;

            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == ' ')
                {
                    first = true;
                    continue;
                }

                if (first)
                {
                    builder.Append(char.ToUpper(text[i]));
                }
                else
                {
                    builder.Append(text[i]);
                }

                first = false;
            }

            return builder.ToString();
        }

        public static string FromPascalCase(this string text)
        {
            StringBuilder newText = new StringBuilder();
            for (var i = 0; i < text.Length; i++)
            {
                // A space goes before each capital that is followed by a non-capital, and the
                // final Trim removes the leading one. For example, "XMLFile" becomes "XML File". A
                // capital in the last position never gets a space.
                if (((i + 1) < text.Length) && char.IsUpper(text[i]) && !char.IsUpper(text[i + 1]))
                {
                    newText.Append(' ');
                    newText.Append(text[i]);
                }
                else
                {
                    newText.Append(text[i]);
                }
            }
            return newText.ToString().Trim();
        }

        public static bool ParseBoolean(object value)
        {
            return ParseBoolean(value?.ToString());
        }

        public static bool ParseBoolean(string value)
        {
            // Matching ignores case and surrounding whitespace, and null means false. An empty
            // string matches no case and throws FormatException.
            switch (value?.ToLower()?.Trim())
            {
                case "1":
                case "true":
                case "yes":
                    return true;
                case "0":
                case "false":
                case "no":
                case null:
                    return false;
                default:
                    throw new FormatException("Unable to parse boolean '" + value + "'");
            }
        }
    }
}
