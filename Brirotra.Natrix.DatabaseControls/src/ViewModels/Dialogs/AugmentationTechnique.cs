namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs
{
    /// <summary>
    /// Diffent supported augmentation techniques.
    /// </summary>
    public enum AugmentationTechnique
    {
        /// <summary>
        /// Each technique appears to pair with its own dialog name in DialogNames.
        /// </summary>
        ModifyVolume,
        SimulateDistance,
        Mix
    }
}
