/*
 * Turns a label string such as "(a, b), (c, \"d,e\")" into one string array per group, here
 * ["a","b"] and ["c","d,e"], keeping commas inside quoted labels.
 */
using System.Text.RegularExpressions;

namespace Drarelix.Viper.Parser;

public static class AxisLabelParser
{
    public static string[][] ParseAxisLabels(string format)
    {
        format = format.Replace("(", "{").Replace(")", "}");
        var regxp = new Regex(@"(?<=^|,)\s*(""(?:""""|[^""])+""|[^,]*)\s*(?=,|$)");
        // The split pattern is captured, so each separator also comes back as an item; trimmed to
        // "," it is then dropped by the Where filter.
        return Regex.Split(format, @"(}\s*,\s*{)").Select(x => x.Trim('{', '}', ' ')).Where(x => x != ",")
                    .Select(x => regxp.Matches(x.Trim('{', '}')).Select(a => a.Groups[1].Value.Trim('"', ' ')).ToArray())
                    .ToArray();
    }
}
