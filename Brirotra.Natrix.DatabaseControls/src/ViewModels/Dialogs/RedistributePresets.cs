using System.ComponentModel;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Presets or selecting ration of sessions allocated to training/test/validtation tests.
    /// </summary>
    public enum RedistributePresets
    {
        /// <summary>
        /// No preset distribution selected, user must explicitly editing ratios.
        /// </summary>
        [Description("No preset")]
        NoPreset,
        /// <summary>
        /// Redistribute with 80% training, 10% validation and 10% test.
        /// </summary>
        [Description("Standard distribution 80/10/10")]
        StandardDistribution,
        /// <summary>
        /// Redistribute with 50% training, and 50% validation set.
        /// </summary>
        [Description("Distribution without test set 50/50/0")]
        DistributionWithoutTestSet,
    }
}
