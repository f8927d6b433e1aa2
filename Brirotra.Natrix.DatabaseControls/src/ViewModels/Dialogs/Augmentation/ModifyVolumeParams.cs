/*
 * Holds a single gain in decibels for a volume change, written as db_gain beside the inherited
 * check_distortion flag.
 */
using System.Text.Json.Serialization;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    public class ModifyVolumeParams : AugmentationParamsBase
    {
        [JsonPropertyName("db_gain")]
        public double GainDb { get; }

        public ModifyVolumeParams(bool checkDistortion, double gainDb) : base(checkDistortion)
        {
            GainDb = gainDb; 
        }
    }
}
