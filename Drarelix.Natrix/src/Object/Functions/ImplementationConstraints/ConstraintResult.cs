/*
 * Three constraint outcomes, ordered from Failed at zero up to Accepted.
 */
namespace Drarelix.Natrix.Object.Functions.ImplementationConstraints;

public enum ConstraintResult
{
    Failed = 0,
    Warning = 1,
    Accepted = 2,
}
