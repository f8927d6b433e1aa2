/*
 * What a build should favor: accuracy, a balance, or speed.
 */
namespace Brirotra.Natrix.Project
{
    public enum Optimization
    {
        Accuracy,
        Balanced,
        Speed
    }
}
