/*
 * Output languages, C and Python, numbered 0 and 1 in declaration order.
 */
namespace Drarelix.Viper
{
    public enum Language
    {
        C,
        Python,
    }
}
