/*
 * Optimizer choices, with Auto as the default (0) ahead of the named optimizers.
 */
namespace Brirotra.Natrix.Project
{
    public enum ODOptimizer
    {
        Auto,
        Adam,
        Adamax,
        AdamW,
        NAdam,
        RAdam,
        RMSProp,
        SGD,
    }
}
