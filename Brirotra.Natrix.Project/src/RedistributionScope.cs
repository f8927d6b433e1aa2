/*
 * Redistribution scope: everything, or only unassigned items.
 */
namespace Brirotra.Natrix.Project
{
    public enum RedistributionScope
    {
        Everything, OnlyUnassigned
    }
}
