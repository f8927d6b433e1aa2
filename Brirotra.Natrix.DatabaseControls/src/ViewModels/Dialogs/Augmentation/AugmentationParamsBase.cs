/*
 * Shared root for the per-augmentation settings, holding the check_distortion flag. The
 * JsonDerivedType attributes let System.Text.Json write a subclass through this base type, adding
 * a $type discriminator of 1, 2 or 3.
 */
using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    [JsonDerivedType(typeof(AddBackgroundSoundParams), 1)]
    [JsonDerivedType(typeof(DistanceSimulationParams), 2)]
    [JsonDerivedType(typeof(ModifyVolumeParams), 3)]
    public abstract class AugmentationParamsBase
    {
        [JsonPropertyName("check_distortion")]
        public bool CheckDistortion { get; }

        protected AugmentationParamsBase(bool checkDistortion)
        {
            CheckDistortion = checkDistortion;
        }
    }
}
