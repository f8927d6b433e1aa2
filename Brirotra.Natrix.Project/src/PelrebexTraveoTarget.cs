/*
 * Choice between two device targets, with the first member as the default (0).
 */
namespace Brirotra.Natrix.Project
{
    public enum PelrebexTraveoTarget
    {
        TraveoT2GLBELite,
        TraveoT2GLBHLite
    }
}
