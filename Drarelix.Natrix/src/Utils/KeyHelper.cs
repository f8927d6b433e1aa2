using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Drarelix.Natrix.Utils;

public static class KeyHelper
{
    /// <summary>
    /// Adds key to taken and returns it, appending a number when the key is taken or has no
    /// digit, e.g. "x" becomes "x1". Comparison ignores case.
    /// </summary>
    public static string AddUnique(this ICollection<string> taken, string key)
    {
        if (string.IsNullOrWhiteSpace(key)) {
            key = "x";
        }
        if (taken.Contains(key, StringComparer.InvariantCultureIgnoreCase) || Regex.IsMatch(key, "[0-9]") == false) {
            var i = 1;
            while (taken.Contains($"{key}{i}", StringComparer.InvariantCultureIgnoreCase)) {
                i++;
            }
            key = $"{key}{i}";
        }
        taken.Add(key);
        return key;
    }
}
