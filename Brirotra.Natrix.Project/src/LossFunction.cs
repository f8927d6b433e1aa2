/*
 * Loss functions to train with: crossentropy, squared, root squared, or absolute error.
 */
namespace Brirotra.Natrix.Project
{
    public enum LossFunction
    {
        CategoricalCrossentropy,
        MeanSquaredError,
        RootMeanSquaredError,
        MeanAbsoluteError,
    }
}
