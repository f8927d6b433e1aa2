/*
 * Chip models that can be targeted, with the first member as the default.
 */
namespace Brirotra.Natrix.Project
{
    public enum SyntiantChip
    {
        NDP120_B0,
        NDP115_A0,
        NDP10X_B0,
    }
}
