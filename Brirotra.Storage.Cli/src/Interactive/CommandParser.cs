using System.Text;
using System.Collections.Generic;

namespace Brirotra.Storage.Cli.Interactive;

/// <summary>
/// Parses command lines into individual arguments, handling quotes and escapes.
/// </summary>
public static class CommandParser
{
    /// <summary>
    /// Parses a command line string into an array of arguments.
    /// Handles quoted strings and escape sequences.
    /// </summary>
    public static string[] Parse(string input)
    {
        // Splits on unquoted spaces and tabs. Double quotes toggle grouping and are dropped. A
        // backslash escapes only a following quote, backslash or space; any other backslash is
        // kept as typed, so "a\b" stays "a\b".
        if (string.IsNullOrWhiteSpace(input))
            return Array.Empty<string>();

        var args = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;
        var escaped = false;

        for (int i = 0; i < input.Length; i++)
        {
            char c = input[i];

            if (escaped)
            {
                // Previous char was backslash, add this char literally
                current.Append(c);
                escaped = false;
            }
            else if (c == '\\')
            {
                // Only escape special characters (quotes, backslash, space)
                if (i + 1 < input.Length && (input[i + 1] == '"' || input[i + 1] == '\\' || input[i + 1] == ' '))
                {
                    // The backslash itself is not appended; the next character goes in literally.
                    escaped = true;
                }
                else
                {
                    // Literal backslash (not escaping a special char)
                    current.Append(c);
                }
            }
            else if (c == '"')
            {
                // Toggle quote mode
                inQuotes = !inQuotes;
            }
            else if ((c == ' ' || c == '\t') && !inQuotes)
            {
                // Space outside quotes - end current argument
                if (current.Length > 0)
                {
                    args.Add(current.ToString());
                    current.Clear();
                }
            }
            else
            {
                // Regular character
                current.Append(c);
            }
        }

        // Add final argument if any
        if (current.Length > 0)
        {
            args.Add(current.ToString());
        }

        // If input ends with an unescaped backslash, preserve it.
        // This keeps interactive typing up to a space-escape possible.
        if (escaped)
        {
            // Only reachable if the last character sets escaped, which the lookahead above never
            // allows, so this block does not run for any input.
            if (current.Length > 0 || args.Count > 0)
            {
                if (current.Length > 0)
                {
                    // Dead: the argument was already added above, so this would append to that
                    // same last entry.
                    args[args.Count - 1] += "\\";
                }
                else
                {
                    args.Add("\\");
                }
            }
        }

        return args.ToArray();
    }
}
