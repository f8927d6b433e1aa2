/*
 * Result of an implementation constraint check: failed, warning or accepted.
 */
namespace Drarelix.Viper.Object.Functions.ImplementationConstraints
{
    public enum ConstraintResult
    {
        Failed,
        Warning,
        Accepted
    }
}
