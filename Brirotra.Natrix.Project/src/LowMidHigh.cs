/*
 * Three-level setting (Low, Mid or High), with Low as the default (0).
 */
namespace Brirotra.Natrix.Project
{
    public enum LowMidHigh
    {
        Low, Mid, High
    }
}
