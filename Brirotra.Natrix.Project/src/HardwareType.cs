/*
 * Hardware families a project can target, with Generic as the default (0).
 */
namespace Brirotra.Natrix.Project
{
    public enum HardwareType
    {
        Generic,
        Pelrebex,
        Syntiant,
    }
}
