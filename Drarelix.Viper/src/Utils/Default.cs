/*
 * Holds a shared UTF-8 encoding that writes no byte order mark.
 */
using System.Text;

namespace Drarelix.Viper.Utils;

public static class Default
{
    public static Encoding Encoding = new UTF8Encoding(false);
}
