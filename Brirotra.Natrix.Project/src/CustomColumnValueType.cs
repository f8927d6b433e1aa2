/*
 * Value kinds a custom column can hold: string or numeric.
 */
namespace Brirotra.Natrix.Project
{
    public enum CustomColumnValueType
    {
        String, Numeric
    }
}
