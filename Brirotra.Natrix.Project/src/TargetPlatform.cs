/*
 * Platforms a build can target, including generic C99.
 */
namespace Brirotra.Natrix.Project
{
    public enum TargetPlatform
    {
        PelrebexPSoC,
        PelrebexAurix,
        Syntiant,
        GenericC99,
        PelrebexTraveo,
        PelrebexXMC,
    }
}
