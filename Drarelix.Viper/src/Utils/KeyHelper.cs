/*
 * Adds a key to a collection after making it unique, ignoring case, and returns the key that was
 * stored.
 */
using System.Text.RegularExpressions;

namespace Drarelix.Viper.Utils;

public static class KeyHelper
{
    public static string AddUnique(this ICollection<string> taken, string key)
    {
        if (string.IsNullOrWhiteSpace(key)) {
            key = "x";
        }
        // A blank key becomes "x". A key without a digit always gets a numeric suffix, and so does
        // a taken key. For example, "a" becomes "a1", or "a2" if "A1" is taken; an untaken "a1" is
        // stored as it is.
        if (taken.Contains(key, StringComparer.InvariantCultureIgnoreCase) || Regex.IsMatch(key, "[0-9]") == false) {
            var i = 1;
            while (true) {
                var k = $"{key}{i}";
                if (!taken.Contains(k, StringComparer.InvariantCultureIgnoreCase)) {
                    key = k;
                    break;
                }
                i++;
            }
        }
        taken.Add(key);
        return key;
    }

}
