/*
 * Choices for the classifier head: global average pool, hybrid, or dense.
 */
namespace Brirotra.Natrix.Project
{
    public enum ClassifierType
    {
        GlobalAveragePool,
        Hybrid,
        Dense,
    }
}
