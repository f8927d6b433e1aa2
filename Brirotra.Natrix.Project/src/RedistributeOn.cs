/*
 * Quantity that redistribution balances: label count or annotated length.
 */
namespace Brirotra.Natrix.Project
{
    public enum RedistributeOn
    {
        LabelCount,
        AnnotatedLength
    }
}
