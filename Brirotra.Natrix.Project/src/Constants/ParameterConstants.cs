/*
 * Caps parameter counts at one million, written as 1000 * 1000.
 */
namespace Brirotra.Natrix.Project.Constants
{
    public static class ParameterConstants
    {
        public const int MaxParameterCount = 1000 * 1000;
    }
}
