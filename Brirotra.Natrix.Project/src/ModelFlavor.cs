/*
 * Model flavor, either SmallKern or LargeKern, with SmallKern as the default (0).
 */
namespace Brirotra.Natrix.Project
{
    public enum ModelFlavor
    {
        SmallKern,
        LargeKern
    }
}
