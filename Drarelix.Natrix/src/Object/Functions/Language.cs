/*
 * Output languages; C comes first and is therefore the default value.
 */
namespace Drarelix.Natrix.Object.Functions;

public enum Language
{
    C,
    Python
}
