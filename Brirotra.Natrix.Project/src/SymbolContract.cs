/*
 * Symbol contracts a set can carry, from Complete to Empty.
 */
namespace Brirotra.Natrix.Project
{
    public enum SymbolContract
    {
        Complete, Unassigned, OneOrNone, None, Empty
    }
}
